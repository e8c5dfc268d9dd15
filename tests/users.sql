INSERT INTO Users VALUES ('ann', NULL), ('bob', 'sales');
