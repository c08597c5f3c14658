-- Seed rows of the AS-8X wages database (the QuataVik service's WagesDBService).
-- Armenian text is stored 8-bit (ArmSCII-8); HI.fSPEC and FOLDERS.fSPEC are fixed-width, positions noted.

INSERT INTO PARAMS (fPARID, fVALUE) VALUES
    ('COMPANYNAME', 'QuataVik Trading CJSC Payroll'), ('CHANGEVER', '5.1.122'), ('WSTARTDATE', '20200101'),
    ('SHOWCALCFROM', '20230101'), ('SHOWCALCTO', '20241231'), ('MAILSENDMETHOD', '1');

-- employee 00012: Anna Petrosyan (wages user 7)
INSERT INTO EMPLBASE (fEMPLDOCISN, fCDRDOCISN, fTABLENUMBER, fWRKPLC, fLASTNAME, fFIRSTNAME, fPATRONYMIC, fELASTNAME, fEFIRSTNAME, fEPATRONYMIC,
                      fGENDEPARTMENT, fPOSITION, fRECRUITDATE, fDISMISSDATE, fSPECIALITY, fPERSONALACCOUNT) VALUES
    (1001, 2001, '00012', 'WG', 'ä»ïñáëÛ³Ý', '²ÝÝ³', '²ñÙ»ÝÇ', 'Petrosyan', 'Anna', 'Armen',
     '01', '003', '2021-02-01 00:00:00.000', NULL, '05', '2470012345678900'),
    (1002, 2002, '00034', 'WG', 'ê³ñ·ëÛ³Ý', '¸³íÇÃ', 'îÇ·ñ³ÝÇ', 'Sargsyan', 'Davit', 'Tigran',
     '01', '003', '2022-05-16 00:00:00.000', NULL, '05', '2470012345678911');
INSERT INTO EMPLEXT (fEMPLDOCISN, fCDRDOCISN, fTABLENUMBER, fSOCCARDNUM, fIDDOCTYPE, fIDDOCNUM, fGIVENBY, fGIVENSDATE, fGIVENEDATE,
                     fPHONENUM1, fEMAIL, fREGADDRESS2, fABIDADDRESS2) VALUES
    (1001, 2001, '00012', '3105880123', '01', 'AN0123456', '001', '2019-06-20 00:00:00.000', '2029-06-20 00:00:00.000',
     '+37491000012', 'anna@quatavik.example', 'ºñ¢³Ý, ²µáíÛ³Ý 1', 'ºñ¢³Ý, ²µáíÛ³Ý 1'),
    (1002, 2002, '00034', '3105880345', '01', 'AN0345678', '001', '2020-01-10 00:00:00.000', '2030-01-10 00:00:00.000',
     '+37491000034', 'davit@quatavik.example', 'ºñ¢³Ý, î»ñÛ³Ý 5', 'ºñ¢³Ý, î»ñÛ³Ý 5');
INSERT INTO DOCSIM (fISN, fIMAGE, fVALUE) VALUES (1001, 'FOTO', X'89504E470D0A1A0A');

INSERT INTO SYSDEF (fSYSTYPE, fNAME, fCAPTION, fECAPTION) VALUES (4, 'WgSpcl', 'Specialities', 'Specialities'), (4, 'IdDocTp', 'ID documents', 'ID documents'),
    (4, 'USERS', 'Users', 'Users'), (0, 'VacAppl', 'Vacation application', 'Vacation application');
INSERT INTO TREES (fTREEID, fCODE, fNAME, fENAME) VALUES
    ('WgSpcl', '05', 'îÝï»ë³·»ï', 'Economist'), ('IdDocTp', '01', '²ÝÓÝ³·Çñ', 'Passport'),
    ('USERS', '7', '²ÝÝ³ ä»ïñáëÛ³Ý', 'Anna Petrosyan'), ('USERS', '9', '¸³íÇÃ ê³ñ·ëÛ³Ý', 'Davit Sargsyan'),
    ('ApprStat', '0', 'êå³ëáõÙ ¿', 'Waiting'), ('ApprStat', '1', 'Ð³ëï³ïí³Í', 'Approved'),
    ('ApprEvnt', '01', 'Sent to approval', 'Sent to approval'), ('ApprEvnt', '02', 'User approved', 'User approved'),
    ('ApprEvnt', '04', 'User rejected', 'User rejected'), ('ApprEvnt', '06', 'Stage completed', 'Stage completed'),
    ('ApprEvnt', '07', 'Recalled from approval', 'Recalled from approval'), ('ApprEvnt', '08', 'Approved', 'Approved'),
    ('ApprEvnt', '09', 'Rejected', 'Rejected');

INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES
    ('Departm', 'Departm', '01', 0, 'üÇÝ³Ýë³Ï³Ý µ³ÅÇÝ', 'Finance department', ''),
    ('WgPosit', 'WgPosit', '003', 0, 'Ð³ßí³å³Ñ', 'Accountant', ''),
    ('WgLvType', 'WgLvType', '01', 0, 'Ð»ñÃ³Ï³Ý ³ñÓ³Ïáõñ¹', 'Annual leave', '0201 1      001     '),
    ('WgLvDayY', 'WgLvDayY', '00012       20240101R', 0, '', '', '20240101                                                                          1  5.001 '),
    ('WgLvDayY', 'WgLvDayY', '00012       20240301C', 0, '', '', '20240301                                                                      2.001       1'),
    ('WgCodRs', 'WgCodRs', '101', 0, 'Salary', 'Salary', '                                 1      '),
    ('WgCodRs', 'WgCodRs', '201', 0, 'Union fee', 'Union fee', '                                 0      '),
    ('WgCodRs', 'WgCodRs', '901', 0, 'Income tax', 'Income tax', '                                 0      '),
    ('WgCodRs', 'WgCodRs', '951', 0, 'Payable', 'Payable', '                                 0      '),
    ('WgCodRs', 'WgCodRs', '971', 0, 'Paid to card', 'Paid to card', '                                 0      '),
    ('VacationApplication', 'VacAppl', '5001', 5001, 'Summer', '', '00034       20240610202406140        -111'),
    ('VacationApplication', 'VacAppl', '5002', 5002, 'Family trip', '', '00034       20240715202407191        -111'),
    ('VacationApplication', 'VacAppl', '5003', 5003, 'Rest', '', '00034       20240819202408231        -111'),
    ('VacationApplication', 'VacAppl', '5004', 5004, 'Autumn', '', '00034       20241007202410111        -111'),
    ('VacationApplication', 'VacAppl', '5005', 5005, 'Hiking', '', '00034       20241104202411081        -111'),
    ('VacationApplication', 'VacAppl', '5006', 5006, 'Winter', '', '00034       20241209202412131        -111'),
    ('AppSch', 'AppSch', 'VACSCH', 6101, '²ñÓ³Ïáõñ¹Ç Ñ³ëï³ïáõÙ', 'Vacation approval', ''),
    ('AppStage', 'AppStage', 'VACST1', 6102, 'Ô»Ï³í³ñ', 'Head', '');

-- salary order (W0) of employee 1001: 1-8 start, 9-16 end, 29 once a month, 30 main, 43 no period, 44 by tariff,
-- 45-53 order groups, 61-92 name, 106-107 time sheet, 111-122 employee, 155 type, 156-161 percent, 162-164 department,
-- 165-172 order number, 180 tariff by days, 181-187 max hours, 188-190 max days, 208-209 work schedule
INSERT INTO HI (fDATE, fTYPE, fOBJECT, fSUM, fOP, fBASE, fSPEC) VALUES
    ('2024-01-01 00:00:00.000', 'W0', 1001, 450000, '101', 3001, '2024010100000000            01            0001              Salary                                       01   00012                                       1  0.0001 0001           0   0.00  0                                        '),
    ('2024-03-31 00:00:00.000', 'W1', 1001, 450000, '101', 3001, '                                                                                                                                                                     21168.003001                                                     '),
    ('2024-03-31 00:00:00.000', 'W2', 1001, 450000, '101', 3001, '2024030120240331202403                                      Salary                                          21            1   10                              168                                                                     '),
    ('2024-03-31 00:00:00.000', 'W2', 1001, 4500, '201', 3001, '2024030120240331202403                                      Union fee                                                     0   00                                                                                                      '),
    ('2024-03-31 00:00:00.000', 'W2', 1001, 90000, '901', 3001, '2024030120240331202403                                                                                                    0   00                                                                                                      '),
    ('2024-03-31 00:00:00.000', 'W2', 1001, 355500, '951', 3001, '2024030120240331202403                                                                                                    0   00                                                                                                      '),
    ('2024-03-31 00:00:00.000', 'W2', 1001, 355500, '971', 3001, '202403012024033120240405                                                                                                  0   00                                                                                                      '),
    ('2024-03-31 00:00:00.000', 'W2', 1001, 1, '981', 3001, '2024030120240331202403                                                                                                    0   00                                                                                                      '),
    ('2024-04-30 00:00:00.000', 'W1', 1001, 107000, '941', 4001, '2024041520240419          1                1                                                                 500012                                                                                                                   ');

INSERT INTO DOCS (fISN, fNAME, fSTATE, fBODY, fCREATIONDATE, fCREATORSUID) VALUES
    (4001, 'WgLeave', 3, 'DATES:20240415' || char(13, 10) || 'DATEE:20240419' || char(13, 10) || 'TABTYPE:1' || char(13, 10) || 'CODT:' || char(13, 10) || 'WORKSCHEDULE:' || char(13, 10) || 'DATESRC:' || char(13, 10) || 'DATEERC:' || char(13, 10) || 'DNIRECALL:' || char(13, 10) || 'FDNI:' || char(13, 10) || 'DEDRECALC:0' || char(13, 10) || '', '2024-04-10 10:00:00.000', 7),
    (5001, 'VacAppl', 1, char(13, 10) || 'EMPLNUMBER:00034 ' || char(13, 10) || 'STARTDATE:20240610 ' || char(13, 10) || 'ENDDATE:20240614 ' || char(13, 10) ||
     'UNPAIDLEAVE:0 ' || char(13, 10) || 'COMMENT:Summer ' || char(13, 10) || 'APPRSTATUS:1 ' || char(13, 10) || 'CHECKEDSTATUS:1 ' || char(13, 10) ||
     'LEAVEISN:-1 ' || char(13, 10), '2024-05-20 09:30:00.000', 9),
    (5002, 'VacAppl', 1, char(13, 10) || 'EMPLNUMBER:00034 ' || char(13, 10) || 'STARTDATE:20240715 ' || char(13, 10) || 'ENDDATE:20240719 ' || char(13, 10) ||
     'UNPAIDLEAVE:1 ' || char(13, 10) || 'COMMENT:Family trip ' || char(13, 10) || 'APPRSTATUS:1 ' || char(13, 10) || 'CHECKEDSTATUS:1 ' || char(13, 10) ||
     'LEAVEISN:-1 ' || char(13, 10), '2024-05-21 09:30:00.000', 9),
    (5003, 'VacAppl', 1, char(13, 10) || 'EMPLNUMBER:00034 ' || char(13, 10) || 'STARTDATE:20240819 ' || char(13, 10) || 'ENDDATE:20240823 ' || char(13, 10) ||
     'UNPAIDLEAVE:1 ' || char(13, 10) || 'COMMENT:Rest ' || char(13, 10) || 'APPRSTATUS:1 ' || char(13, 10) || 'CHECKEDSTATUS:1 ' || char(13, 10) ||
     'LEAVEISN:-1 ' || char(13, 10), '2024-05-21 09:30:00.000', 9),
    (5004, 'VacAppl', 1, char(13, 10) || 'EMPLNUMBER:00034 ' || char(13, 10) || 'STARTDATE:20241007 ' || char(13, 10) || 'ENDDATE:20241011 ' || char(13, 10) ||
     'UNPAIDLEAVE:1 ' || char(13, 10) || 'COMMENT:Autumn ' || char(13, 10) || 'APPRSTATUS:1 ' || char(13, 10) || 'CHECKEDSTATUS:1 ' || char(13, 10) ||
     'LEAVEISN:-1 ' || char(13, 10), '2024-05-21 09:30:00.000', 9),
    (5005, 'VacAppl', 1, char(13, 10) || 'EMPLNUMBER:00034 ' || char(13, 10) || 'STARTDATE:20241104 ' || char(13, 10) || 'ENDDATE:20241108 ' || char(13, 10) ||
     'UNPAIDLEAVE:1 ' || char(13, 10) || 'COMMENT:Hiking ' || char(13, 10) || 'APPRSTATUS:1 ' || char(13, 10) || 'CHECKEDSTATUS:1 ' || char(13, 10) ||
     'LEAVEISN:-1 ' || char(13, 10), '2024-05-21 09:30:00.000', 9),
    (5006, 'VacAppl', 1, char(13, 10) || 'EMPLNUMBER:00034 ' || char(13, 10) || 'STARTDATE:20241209 ' || char(13, 10) || 'ENDDATE:20241213 ' || char(13, 10) ||
     'UNPAIDLEAVE:1 ' || char(13, 10) || 'COMMENT:Winter ' || char(13, 10) || 'APPRSTATUS:1 ' || char(13, 10) || 'CHECKEDSTATUS:1 ' || char(13, 10) ||
     'LEAVEISN:-1 ' || char(13, 10), '2024-05-21 09:30:00.000', 9),
    (6101, 'AppSch', 1, 'NTFAPPR:0' || char(13, 10) || 'NTFSA:0' || char(13, 10) || 'NTFCA:0' || char(13, 10) || 'NTFSR:0' || char(13, 10) || 'NTFCR:0' || char(13, 10), '2020-01-01 00:00:00.000', 1);

-- vacation application 5001 of employee 00034, sent by user 9, waits for user 7 at the only stage of scheme VACSCH
INSERT INTO DOCSG (fISN, fGRID, fROW, fCOL, fVALUE) VALUES (6101, 'APPRSTAGES', 1, 'NUMBER', '1'), (6101, 'APPRSTAGES', 1, 'CODE', 'VACST1'),
    (6101, 'DOCTYPES', 1, 'CODE', 'VacAppl');
INSERT INTO APPRSTATUS (fISN, fSCHEME, fSTAGE, fSENDERSUID, fDOCNUM, fDATE, fSUM, fCOMMENT, fDATESENT) VALUES
    (5001, 'VACSCH', 'VACST1', 9, '', '2024-06-10 00:00:00.000', 0, 'Summer', '2024-05-20 09:35:00.000'),
    (5002, 'VACSCH', 'VACST1', 9, '', '2024-07-15 00:00:00.000', 0, 'Family trip', '2024-05-21 09:35:00.000'),
    (5003, 'VACSCH', 'VACST1', 9, '', '2024-08-19 00:00:00.000', 0, 'Rest', '2024-05-21 09:36:00.000'),
    (5004, 'VACSCH', 'VACST1', 9, '', '2024-10-07 00:00:00.000', 0, 'Autumn', '2024-05-21 09:37:00.000'),
    (5005, 'VACSCH', 'VACST1', 9, '', '2024-11-04 00:00:00.000', 0, 'Hiking', '2024-05-21 09:38:00.000'),
    (5006, 'VACSCH', 'VACST1', 9, '', '2024-12-09 00:00:00.000', 0, 'Winter', '2024-05-21 09:39:00.000');
INSERT INTO APPRSTAGESTATUS (fISN, fSUID, fRESPONSE, fAPPROVERID) VALUES (5001, '7', '0', NULL), (5002, '7', '0', NULL), (5003, '7', '0', NULL), (5004, '7', '0', NULL), (5005, '7', '0', NULL), (5006, '7', '0', NULL);
INSERT INTO APPRSTAGEUSERS (fSTAGECODE, fSUBSTAGEISN, fSUID, fRAPPRCOUNT) VALUES ('VACST1', 6102, '7', 1);
INSERT INTO APPRLOG (fISN, fSUID, fACTION, fCOMMENT, fCOMPNAME, fDATE) VALUES (5001, 9, '01', 'Summer', 'MOBILE', '2024-05-20 09:35:00.000');
INSERT INTO APPRPARAMS (fPARID, fDOCTYPE, fSUID, fVALUE) VALUES ('HASAPPROVALPHASE', 'VacAppl', -1, 1), ('HASCHECKPHASE', 'VacAppl', -1, 0);
INSERT INTO USERPARAMS (fSUID, fPARID, fVALUE) VALUES (7, 'EMAILADDRESS', 'anna@quatavik.example'), (9, 'EMAILADDRESS', 'davit@quatavik.example');

-- document definition of the vacation application (SYSDEF.fDESCR)
UPDATE SYSDEF SET fDESCR = 'DOCUMENT{NAME=VacAppl;CAPTION=²ñÓ³Ïáõñ¹Ç ¹ÇÙáõÙ;ECAPTION=Vacation application;PAGE{NAME=P1;};REKVIZIT{NAME=EMPLNUMBER;CAPTION=²ßË³ï³ÏÇó;ECAPTION=Employee;TYPE=Folder(Employee,12);};REKVIZIT{NAME=STARTDATE;CAPTION=êÏÇ½µ;ECAPTION=Start date;TYPE=Date;};REKVIZIT{NAME=ENDDATE;CAPTION=²í³ñï;ECAPTION=End date;TYPE=Date;};REKVIZIT{NAME=UNPAIDLEAVE;CAPTION=âí×³ñíáÕ;ECAPTION=Unpaid leave;TYPE=Boolean;};REKVIZIT{NAME=COMMENT;CAPTION=Ø»ÏÝ³µ³ÝáõÃÛáõÝ;ECAPTION=Comment;TYPE=C(150);};REKVIZIT{NAME=APPRSTATUS;CAPTION=Ð³ëï³ïÙ³Ý Ï³ñ·³íÇ×³Ï;ECAPTION=Approval status;TYPE=C(1);};REKVIZIT{NAME=CHECKEDSTATUS;CAPTION=êïáõ·í³Í;ECAPTION=Checked;TYPE=C(1);};REKVIZIT{NAME=LEAVEISN;CAPTION=²ñÓ³Ïáõñ¹;ECAPTION=Leave;TYPE=N(10,0);};};SCRIPT{};' WHERE fSYSTYPE = 0 AND fNAME = 'VacAppl';
INSERT INTO FOLDERS (fFOLDERID, fNAME, fKEY, fISN, fCOM, fECOM, fSPEC) VALUES ('Employee', 'Employee', '00012', 1001, 'ä»ïñáëÛ³Ý ²ÝÝ³', 'Petrosyan Anna', ''),
    ('Employee', 'Employee', '00034', 1002, 'ê³ñ·ëÛ³Ý ¸³íÇÃ', 'Sargsyan Davit', '');
