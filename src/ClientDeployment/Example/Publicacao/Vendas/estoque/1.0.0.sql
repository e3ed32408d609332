CREATE DATABASE estoque
GO
USE estoque
GO
CREATE TABLE produtos (id int PRIMARY KEY, descricao varchar(60), quantidade int)
GO
INSERT INTO produtos VALUES (1, 'Caneta', 100)
