-- Seed rows of the AS-8X wages database (the QuataVik service's WagesDBService).
INSERT INTO PARAMS (fPARID, fVALUE) VALUES ('COMPANYNAME', 'QuataVik Trading CJSC Payroll'), ('CHANGEVER', '5.1.122');
