-- Stands in for the tenant's ERP database (GalsaRo): creates it afresh. Loaded by stubs/GalsaRo (GalsaRoLoader).
DROP DATABASE IF EXISTS GalsaRoDemo;
CREATE DATABASE GalsaRoDemo;
GO
