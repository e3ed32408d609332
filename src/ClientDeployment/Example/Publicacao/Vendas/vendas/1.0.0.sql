CREATE DATABASE vendas
GO
USE vendas
GO
CREATE TABLE clientes (id int PRIMARY KEY, nome varchar(60))
GO
INSERT INTO clientes VALUES (1, 'Ana'), (2, 'Bruno')
