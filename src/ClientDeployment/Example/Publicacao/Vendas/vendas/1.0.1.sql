USE vendas
GO
CREATE TABLE pedidos (id int PRIMARY KEY, cliente int REFERENCES clientes (id), total numeric(10, 2))
GO
INSERT INTO pedidos VALUES (1, 1, 150.00)
