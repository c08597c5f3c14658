-- Seed rows of the AS-8X enterprise database (the QuataVik service's DBService).
-- Armenian text is stored 8-bit (ArmSCII-8). Users: 5 Anna (approver), 6 Lilit (approver), 8 Gor (sender).

INSERT INTO PARAMS (fPARID, fVALUE) VALUES ('COMPANYNAME', 'QuataVik Trading CJSC'), ('CHANGEVER', '8.2.417'), ('MAILSENDMETHOD', '1');
INSERT INTO USERPARAMS (fSUID, fPARID, fVALUE) VALUES (5, 'EMAILADDRESS', 'anna@quatavik.example'), (6, 'EMAILADDRESS', 'lilit@quatavik.example'),
    (8, 'EMAILADDRESS', 'gor@quatavik.example');

INSERT INTO SYSDEF (fSYSTYPE, fNAME, fCAPTION, fECAPTION) VALUES (4, 'USERS', 'Users', 'Users'),
    (0, 'PurchReq', '¶ÝÙ³Ý Ñ³Ûï', 'Purchase request'), (0, 'IODemReq', 'Ü»ñùÇÝ Ñ³Ûï', 'Internal request'),
    (0, 'CnCont', 'ä³ÛÙ³Ý³·Çñ', 'Contract');

INSERT INTO TREES (fTREEID, fCODE, fNAME, fENAME) VALUES
    ('USERS', '5', '²ÝÝ³ ä»ïñáëÛ³Ý', 'Anna Petrosyan'),
    ('USERS', '6', 'ÈÇÉÇÃ Ð³ÏáµÛ³Ý', 'Lilit Hakobyan'),
    ('USERS', '8', '¶áé Ø³ÝáõÏÛ³Ý', 'Gor Manukyan'),
    ('ApprStat', '0', 'êå³ëáõÙ ¿', 'Waiting'),
    ('ApprStat', '1', 'Ð³ëï³ïí³Í', 'Approved'),
    ('ApprEvnt', '01', 'àõÕ³ñÏí»É ¿ Ñ³ëï³ïÙ³Ý', 'Sent to approval'),
    ('ApprEvnt', '02', 'Ð³ëï³ï»É ¿', 'User approved'),
    ('ApprEvnt', '04', 'Ø»ñÅ»É ¿', 'User rejected'),
    ('ApprEvnt', '05', '²Ýó»É ¿ Ñ³çáñ¹ ÷áõÉ', 'Moved to next stage'),
    ('ApprEvnt', '06', 'öáõÉÝ ³í³ñïí³Í ¿', 'Stage completed'),
    ('ApprEvnt', '08', 'Ð³ëï³ïí³Í ¿', 'Approved'),
    ('ApprEvnt', '09', 'Ø»ñÅí³Í ¿', 'Rejected'),
    ('ApprDocs', 'PurchReq', '¶ÝÙ³Ý Ñ³Ûï', 'Purchase request'),
    ('ApprDocs', 'IODemReq', 'Ü»ñùÇÝ Ñ³Ûï', 'Internal request'),
    ('ApprDocs', 'CnCont', 'ä³ÛÙ³Ý³·Çñ', 'Contract'),
    ('DocAppSt', '0', 'âÑ³ëï³ïí³Í', 'Not approved'),
    ('DocAppSt', '1', 'Ð³ëï³ïÙ³Ý ÁÝÃ³óùáõÙ', 'Approving'),
    ('DocAppSt', '2', 'Ð³ëï³ïí³Í', 'Approved'),
    ('DocAppSt', '3', 'Ø»ñÅí³Í', 'Rejected'),
    ('Division', '01', '¶ÉË³Ù³ë³ÛÇÝ ·ñ³ë»ÝÛ³Ï', 'Head office'),
    ('Budget', 'B24', '´Ûáõç» 2024', 'Budget 2024'),
    ('BItem', 'OFF', '¶ñ³ë»ÝÛ³Ï³ÛÇÝ Í³Ëë»ñ', 'Office expenses'),
    ('Priority', '1', '´³ñÓñ', 'High');

INSERT INTO VFORNEWEMP (fTABLENUMBER, fNAME, fENAME) VALUES ('00012', '²ÝÝ³ ä»ïñáëÛ³Ý', 'Anna Petrosyan'), ('00051', '¶áé Ø³ÝáõÏÛ³Ý', 'Gor Manukyan');
INSERT INTO MATERIALS (fISN, fCODE, fNAME, fENAME, fQNTUNIT, fQNTUNITBRIEF, fQNTUNITEBRIEF, fPRICE) VALUES
    (9101, 'MT001', 'ÂáõÕÃ A4', 'Paper A4', '001', 'ïáõ÷', 'box', 2500),
    (9102, 'MT002', 'îáÝ»ñ', 'Toner', '002', 'Ñ³ï', 'pcs', 18000);

INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES
    ('Currency', 'Currency', 'AMD', 0, 'Ð³ÛÏ³Ï³Ý ¹ñ³Ù', 'Armenian dram', '1AMD051'),
    ('Currency', 'Currency', 'USD', 0, 'US dollar', 'US dollar', '0USD840'),
    ('Currency', 'Currency', 'EUR', 0, 'Euro', 'Euro', '0EUR978'),
    ('MTDepart', 'MTDepart', 'D01', 0, 'Ø³ï³Ï³ñ³ñÙ³Ý µ³ÅÇÝ', 'Supply department', ''),
    ('Services', 'Services', 'SRV01', 0, '²é³ùáõÙ', 'Delivery', 'srv   '),
    ('Material', 'Material', 'MT001', 9101, 'ÂáõÕÃ A4', 'Paper A4', ''),
    ('Material', 'Material', 'MT002', 9102, 'îáÝ»ñ', 'Toner', ''),
    ('PurchReq', 'PurchReq', 'PR-0001', 7001, 'Office paper', '', '20240520                     1100                           '),
    ('SOBase', 'PurchReq', 'PR-0001', 7001, 'Office paper', '', '                                            0000            '),
    ('IODemReq', 'IODemReq', 'IR-0001', 7002, 'Toner for printers', '', '20240521                                 11                 0         '),
    ('SOBase', 'IODemReq', 'IR-0001', 7002, 'Toner for printers', '', '                                            0000            '),
    ('ReserveBase', 'IODemReq', 'IR-0001', 7002, 'Toner for printers', '', '                                            000             '),
    ('CnCont', 'CnCont', 'C-0001', 7003, 'Cleaning services', '', ''),
    ('AppSch', 'AppSch', 'PRSCH', 7101, '¶ÝÙ³Ý Ñ³Ûï»ñÇ Ñ³ëï³ïáõÙ', 'Purchase request approval', ''),
    ('AppSch', 'AppSch', 'IRSCH', 7102, 'Ü»ñùÇÝ Ñ³Ûï»ñÇ Ñ³ëï³ïáõÙ', 'Internal request approval', ''),
    ('AppSch', 'AppSch', 'CNSCH', 7103, 'ä³ÛÙ³Ý³·ñ»ñÇ Ñ³ëï³ïáõÙ', 'Contract approval', ''),
    ('AppStage', 'AppStage', 'PRST1', 0, '¶ÝáõÙÝ»ñÇ Õ»Ï³í³ñ', 'Head of purchasing', ''),
    ('AppStage', 'AppStage', 'IRST1', 0, '´³ÅÝÇ Õ»Ï³í³ñ', 'Head of department', ''),
    ('AppStage', 'AppStage', 'IRST2', 0, 'üÇÝ³Ýë³Ï³Ý ïÝûñ»Ý', 'Finance director', ''),
    ('AppStage', 'AppStage', 'CNST1', 0, 'Æñ³í³µ³Ý', 'Lawyer', '');

-- documents waiting for approval, sent by user 8
INSERT INTO DOCS (fISN, fNAME, fSTATE, fNEXTTRANS, fBODY, fCREATIONDATE, fCREATORSUID) VALUES
    (7001, 'PurchReq', 1, 3, 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'DATE:20240520' || char(13, 10) || 'DOCNUM:PR-0001' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'BUDGET:B24' || char(13, 10) || 'BITEM:OFF' || char(13, 10) || 'EXPCENTER:D01' || char(13, 10) || 'REQPERS:00051' || char(13, 10) || 'DUEDATE:20240630' || char(13, 10) || 'PRIORITY:1' || char(13, 10) || 'COMMENT:Office paper' || char(13, 10) || 'ISCMPLMT:0' || char(13, 10) || 'ISCMPLS:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'MTSUMALL:25000' || char(13, 10) || 'SRVSUMALL:5000' || char(13, 10) || '', '2024-05-20 11:00:00.000', 8),
    (7002, 'IODemReq', 1, 2, 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'DATE:20240521' || char(13, 10) || 'DOCNUM:IR-0001' || char(13, 10) || 'BUDGET:B24' || char(13, 10) || 'BITEM:OFF' || char(13, 10) || 'REQUESTER:D01' || char(13, 10) || 'REQPERS:00012' || char(13, 10) || 'DAYTODUE:10' || char(13, 10) || 'DUEDATE:20240531' || char(13, 10) || 'PRIORITY:1' || char(13, 10) || 'COMMENT:Toner for printers' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || 'CUR:AMD' || char(13, 10) || '', '2024-05-21 12:00:00.000', 8),
    (7003, 'CnCont', 1, 1, 'CODE:C-0001' || char(13, 10) || 'STATE:1' || char(13, 10) || 'NAME:Cleaning services' || char(13, 10) || 'INTCODE:CL-24' || char(13, 10) || 'ENAME:Cleaning services' || char(13, 10) || 'PARTNER:P0007' || char(13, 10) || 'VATTYPE:1' || char(13, 10) || 'STARTDATE:20240601' || char(13, 10) || 'ENDDATE:20250531' || char(13, 10) || 'TYPECNTR:B' || char(13, 10) || 'GROUP:01' || char(13, 10) || 'CUR:AMD' || char(13, 10) || 'PROJECT:' || char(13, 10) || 'OTHERGROUP:' || char(13, 10) || 'AGREESUM:1200000' || char(13, 10) || 'DEBTLIMIT:300000' || char(13, 10) || 'PERIODLIM:30' || char(13, 10) || 'RESP:00012' || char(13, 10) || 'SIGNEDDEP:01' || char(13, 10) || 'LOCATION:Yerevan' || char(13, 10) || 'REMINDER:5' || char(13, 10) || 'CLOSED:0' || char(13, 10) || 'FILIAL:000' || char(13, 10) || 'DIVISION:01' || char(13, 10) || 'VALDATE:' || char(13, 10) || 'DATECLOSED:' || char(13, 10) || 'PSETTLACC:1930012345670100' || char(13, 10) || 'OURSETTLACC:1570098765430100' || char(13, 10) || 'EXPACCRL:0' || char(13, 10) || 'APPRSTATUS:1' || char(13, 10) || '', '2024-05-22 13:00:00.000', 8),
    (7101, 'AppSch', 1, 1, 'NTFAPPR:0' || char(13, 10) || 'NTFSA:1' || char(13, 10) || 'NTFCA:0' || char(13, 10) || 'NTFADDA:' || char(13, 10) || 'NTFSR:1' || char(13, 10) || 'NTFCR:0' || char(13, 10) || 'NTFADDR:' || char(13, 10) || '', '2020-01-01 00:00:00.000', 1),
    (7102, 'AppSch', 1, 1, 'NTFAPPR:1' || char(13, 10) || 'NTFSA:0' || char(13, 10) || 'NTFCA:0' || char(13, 10) || 'NTFADDA:' || char(13, 10) || 'NTFSR:0' || char(13, 10) || 'NTFCR:0' || char(13, 10) || 'NTFADDR:' || char(13, 10) || '', '2020-01-01 00:00:00.000', 1),
    (7103, 'AppSch', 1, 1, 'NTFAPPR:0' || char(13, 10) || 'NTFSA:1' || char(13, 10) || 'NTFCA:1' || char(13, 10) || 'NTFADDA:legal@quatavik.example' || char(13, 10) || 'NTFSR:0' || char(13, 10) || 'NTFCR:0' || char(13, 10) || 'NTFADDR:' || char(13, 10) || '', '2020-01-01 00:00:00.000', 1);

INSERT INTO DOCSG (fISN, fGRID, fROW, fCOL, fVALUE) VALUES
    (7001, 'MTLIST', 1, 'CODE', 'MT001'),
    (7001, 'MTLIST', 1, 'NAME', 'Paper A4'),
    (7001, 'MTLIST', 1, 'MEASURE', 'box'),
    (7001, 'MTLIST', 1, 'QUANTITY', '10'),
    (7001, 'MTLIST', 1, 'PRICE', '2500'),
    (7001, 'MTLIST', 1, 'SUM', '25000'),
    (7001, 'MTLIST', 1, 'DESCR', 'A4 80 g'),
    (7001, 'MTLIST', 1, 'DUEDATE', '20240630'),
    (7001, 'SRVLIST', 1, 'CODE', 'SRV01'),
    (7001, 'SRVLIST', 1, 'NAME', 'Delivery'),
    (7001, 'SRVLIST', 1, 'MEASURE', 'srv'),
    (7001, 'SRVLIST', 1, 'QUANTITY', '1'),
    (7001, 'SRVLIST', 1, 'PRICE', '5000'),
    (7001, 'SRVLIST', 1, 'SUM', '5000'),
    (7001, 'SRVLIST', 1, 'DUEDATE', '20240630'),
    (7002, 'ORDERLIST', 1, 'CODE', 'MT002'),
    (7002, 'ORDERLIST', 1, 'NAME', 'Toner'),
    (7002, 'ORDERLIST', 1, 'MEASURE', 'pcs'),
    (7002, 'ORDERLIST', 1, 'QUANTITY', '2'),
    (7002, 'ORDERLIST', 1, 'COST', '18000'),
    (7002, 'ORDERLIST', 1, 'SUM', '36000'),
    (7002, 'ORDERLIST', 1, 'DESCR', 'For printers'),
    (7101, 'APPRSTAGES', 1, 'NUMBER', '1'),
    (7101, 'APPRSTAGES', 1, 'CODE', 'PRST1'),
    (7101, 'DOCTYPES', 1, 'CODE', 'PurchReq'),
    (7102, 'APPRSTAGES', 1, 'NUMBER', '1'),
    (7102, 'APPRSTAGES', 1, 'CODE', 'IRST1'),
    (7102, 'APPRSTAGES', 2, 'NUMBER', '2'),
    (7102, 'APPRSTAGES', 2, 'CODE', 'IRST2'),
    (7102, 'DOCTYPES', 1, 'CODE', 'IODemReq'),
    (7103, 'APPRSTAGES', 1, 'NUMBER', '1'),
    (7103, 'APPRSTAGES', 1, 'CODE', 'CNST1'),
    (7103, 'DOCTYPES', 1, 'CODE', 'CnCont'),
    (7201, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7201, 'APPROVERS', 1, 'CODE', '5'),
    (7202, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7202, 'APPROVERS', 1, 'CODE', '5'),
    (7203, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7203, 'APPROVERS', 1, 'CODE', '6'),
    (7204, 'APPROVERS', 1, 'USRORAPP', '0'),
    (7204, 'APPROVERS', 1, 'CODE', '5');
INSERT INTO APPRSTAGEUSERS (fSTAGECODE, fSUBSTAGEISN, fSUID, fRAPPRCOUNT) VALUES
    ('PRST1', 7201, '5', 1), ('IRST1', 7202, '5', 1), ('IRST2', 7203, '6', 1), ('CNST1', 7204, '5', 1);
INSERT INTO APPRSTATUS (fISN, fSCHEME, fSTAGE, fSENDERSUID, fDOCNUM, fDATE, fSUM, fCOMMENT, fDATESENT) VALUES
    (7001, 'PRSCH', 'PRST1', 8, 'PR-0001', '2024-05-20 00:00:00.000', 30000, 'Office paper', '2024-05-20 11:05:00.000'),
    (7002, 'IRSCH', 'IRST1', 8, 'IR-0001', '2024-05-21 00:00:00.000', 36000, 'Toner for printers', '2024-05-21 12:05:00.000'),
    (7003, 'CNSCH', 'CNST1', 8, 'C-0001', '2024-06-01 00:00:00.000', 1200000, 'Cleaning services', '2024-05-22 13:05:00.000');
INSERT INTO APPRSTAGESTATUS (fISN, fSUID, fRESPONSE, fAPPROVERID) VALUES (7001, '5', '0', NULL), (7002, '5', '0', NULL), (7003, '5', '0', NULL);
INSERT INTO APPRLOG (fISN, fSUID, fACTION, fCOMMENT, fCOMPNAME, fDATE) VALUES
    (7001, 8, '01', 'Office paper', 'PC-GOR', '2024-05-20 11:05:00.000'), (7002, 8, '01', 'Toner for printers', 'PC-GOR', '2024-05-21 12:05:00.000'),
    (7003, 8, '01', 'Cleaning services', 'PC-GOR', '2024-05-22 13:05:00.000');
