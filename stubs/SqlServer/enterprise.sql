-- Seed rows of the AS-8X enterprise database (the QuataVik service's DBService).
INSERT INTO PARAMS (fPARID, fVALUE) VALUES ('COMPANYNAME', 'QuataVik Trading CJSC'), ('CHANGEVER', '8.2.417');

INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fSPEC, fECOM) VALUES
    ('Currency', 'Currency', 'AMD', 0, 'Armenian dram', '1AMD051', 'Armenian dram'),
    ('Currency', 'Currency', 'USD', 0, 'US dollar', '0USD840', 'US dollar'),
    ('Currency', 'Currency', 'EUR', 0, 'Euro', '0EUR978', 'Euro');
