// Part of the SQL Server stand-in: the AS-8X stored procedures that the service calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStub
{
    public static class Procedures
    {
        private delegate void Procedure(Session session, Dictionary<string, Parameter> args, TokenWriter answer);

        private static readonly Dictionary<string, Procedure> All = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase)
        {
            ["asp_FProp"] = FolderProperties,
            ["aspe_FPosByKey"] = FolderProperties,
            ["aspe_FEmpByKeyOrISN"] = FolderProperties,
            ["asp_GetNewISN"] = GetNewIsn,
            ["asp_UpdateDoc"] = UpdateDoc,
            ["asp_WriteToLog"] = WriteToLog,
            ["sp_send_dbmail"] = SendDbMail,
            ["aspe_LoadMaterialDesc"] = LoadMaterialDesc,
            ["aspe_LoadMTUnitDesc"] = LoadMaterialUnitDesc,
            ["aspe_StoreOrderOp"] = StoreOrderOp,
            ["aspe_StoreOrderHIOp"] = StoreOrderHIOp,
            ["asp_GetISN"] = GetIsn,
            ["aspe_StoreContrHIFact"] = StoreContractFact,
            ["aspe_UpdateContrRest"] = UpdateContractRest,
            ["aspe_ContractLimit"] = ContractLimit
        };

        private static object Arg(Dictionary<string, Parameter> args, string name)
        {
            // A parameter the caller did not pass reads as null here, so each procedure either
            // uses the fallback written after ?? at the call or passes the null on. SQL Server
            // instead raises error 201 when a parameter that has no default is left out.
            return args.TryGetValue(name, out var p) ? p.Value : null;
        }

        private static void Set(Dictionary<string, Parameter> args, string name, object value)
        {
            if (args.TryGetValue(name, out var p))
            {
                p.Value = value is DBNull ? null : value;
            }
        }

        private static List<object[]> Rows(Session session, string sql, params (string name, object value)[] args)
        {
            using var command = session.Connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in args)
            {
                command.Parameters.AddWithValue(name, Values.ToSqlite(value));
            }
            return Session.Guard(() =>
            {
                var rows = new List<object[]>();
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                return rows;
            });
        }

        /// <summary>
        /// A folder element by folder and key (an employee also by ISN): its ISN, name, comments, spec,
        /// status, branch and department; ISN NULL when there is none.
        /// </summary>
        private static void FolderProperties(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            string folder = Values.ToText(Arg(args, "FOLDERID"))?.Trim() ?? "";
            string key = Values.ToText(Arg(args, "KEY"))?.Trim() ?? "";
            var rows = Rows(session, @"SELECT fISN, fNAME, fCOM, fSPEC, fSTATUS, fECOM, fDCBRANCH, fDCDEPART, fKEY FROM FOLDERS
                                       WHERE fFOLDERID = @folder COLLATE TSQL AND (fKEY = @key COLLATE TSQL OR (@byIsn = 1 AND fISN = @key))",
                            ("@folder", folder), ("@key", key), ("@byIsn", folder == "Employee" || folder == "MatResp" ? 1 : 0));
            var row = rows.FirstOrDefault();
            Set(args, "ISN", row?[0]);
            Set(args, "NAME", row?[1]);
            Set(args, "COM", row?[2]);
            Set(args, "SPEC", row?[3]);
            Set(args, "STATUS", row?[4]);
            Set(args, "ECOM", row?[5]);
            Set(args, "BRANCH", row?[6]);
            Set(args, "DEPART", row?[7]);
            if (row != null)
            {
                Set(args, "KEY", row[8]);
            }
        }

        /// <summary>
        /// Reserves the ISN asked for; STATUS 1 when a document or an earlier call already has it.
        /// </summary>
        private static void GetNewIsn(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            long isn = Values.ToLong(Arg(args, "ISN"));
            bool taken = Rows(session, "SELECT 1 FROM ISNS WHERE fISN = @isn UNION ALL SELECT 1 FROM DOCS WHERE fISN = @isn", ("@isn", isn)).Count > 0;
            if (!taken)
            {
                Rows(session, "INSERT INTO ISNS (fISN) VALUES (@isn)", ("@isn", isn));
            }
            Set(args, "STATUS", taken ? 1L : 0L);
        }

        /// <summary>
        /// Stores a document's body, state and next transaction if it is unchanged since OLDTS:
        /// RETST 0 done, 1 deleted or missing, 2 changed by another user.
        /// </summary>
        private static void UpdateDoc(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            long isn = Values.ToLong(Arg(args, "ISN"));
            var row = Rows(session, "SELECT fSTATE, fTS FROM DOCS WHERE fISN = @isn", ("@isn", isn)).FirstOrDefault();
            long status;
            if (row == null || Values.ToLong(row[0]) == 999)
            {
                status = 1;
            }
            else if (Arg(args, "OLDTS") is byte[] ts && !ts.SequenceEqual((byte[])row[1]))
            {
                status = 2;
            }
            else
            {
                Rows(session, "UPDATE DOCS SET fNEXTTRANS = @next, fSTATE = @state, fBODY = @body WHERE fISN = @isn",
                     ("@next", Arg(args, "NEXTTRANS")), ("@state", Arg(args, "STATE")), ("@body", Arg(args, "BODY")), ("@isn", isn));
                status = 0;
            }
            Set(args, "RETST", status);
        }

        private static void WriteToLog(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            Rows(session, @"INSERT INTO DOCLOG (fISN, fSUID, fDATE, fOP, fSTATE, fSUIDCOR, fCOM, fCOMPNAME, fDCRID)
                            VALUES (@isn, @suid, @date, @op, @state, @suidcor, @com, @compname, @dcrid)",
                 ("@isn", Arg(args, "ISN")), ("@suid", Arg(args, "SUID")), ("@date", DateTime.Now), ("@op", Arg(args, "OP")),
                 ("@state", Arg(args, "STATE")), ("@suidcor", Arg(args, "SUIDCOR") ?? -1L), ("@com", Arg(args, "COM") ?? ""),
                 ("@compname", Arg(args, "COMPNAME") ?? ""), ("@dcrid", Arg(args, "DCRID") ?? -1L));
        }

        /// <summary>
        /// A material by ISN (Mode 1) or code (Mode 2) with its units and prices; ISN -1 or an empty code when
        /// there is none. The properties that the stand-in's MATERIALS does not hold answer empty, 0 or false.
        /// </summary>
        private static void LoadMaterialDesc(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            bool byIsn = Values.ToLong(Arg(args, "Mode")) == 1;
            var row = Rows(session, @"SELECT fISN, fCODE, fNAME, fENAME, fQNTUNIT, fQNTUNITBRIEF, fQNTUNITEBRIEF, fACC, fGROUP, fPRICE FROM MATERIALS
                                      WHERE (@byIsn = 1 AND fISN = @isn) OR (@byIsn = 0 AND fCODE = @code COLLATE TSQL)",
                           ("@byIsn", byIsn ? 1 : 0), ("@isn", Arg(args, "ISN") ?? -1L), ("@code", Arg(args, "Code") ?? "")).FirstOrDefault();
            foreach (var output in args.Values.Where(p => p.Output))
            {
                output.Value = output.Type == SqlType.Text ? "" : output.Type == SqlType.Bit ? (object)false : output.Type.Tds == SqlType.DecimalN ? 0m : (object)0L;
            }
            if (row == null)
            {
                Set(args, "ISN", -1L);
                Set(args, "Code", "");
                return;
            }
            Set(args, "ISN", row[0]);
            Set(args, "Code", row[1]);
            Set(args, "Name", row[2]);
            Set(args, "Ename", row[3]);
            Set(args, "QntUnitCode", row[4]);
            Set(args, "DefaultQntUnitCode", row[4]);
            Set(args, "QntUnitBrief", row[5]);
            Set(args, "DefaultQntBrief", row[5]);
            Set(args, "QntUnitEBrief", row[6]);
            Set(args, "DefaultQntEBrief", row[6]);
            Set(args, "Acc", row[7]);
            Set(args, "MtGroup", row[8]);
            Set(args, "SaleCurCode", "AMD");
            Set(args, "SalePrice", Values.ToDecimal(row[9]));
            Set(args, "SalePriceAMD", Values.ToDecimal(row[9]));
            Set(args, "Requestable", true);
        }

        /// <summary>
        /// A unit of a material by its ISN (Mode 1) or by the material's ISN and the unit's code (Mode 2), with its
        /// coefficient to the base unit and prices; MtISN (Mode 1) or ISN (Mode 2) -1 when there is none.
        /// </summary>
        private static void LoadMaterialUnitDesc(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            bool byIsn = Values.ToLong(Arg(args, "Mode")) == 1;
            var row = Rows(session, @"SELECT fISN, fMTISN, fQNTUNITCODE, fCOEFFICIENT, fCUR, fPRICE, fPRICEAMD, fISBASE, fCLOSED FROM MTUNITS
                                      WHERE (@byIsn = 1 AND fISN = @isn) OR (@byIsn = 0 AND fMTISN = @mt AND fQNTUNITCODE = @unit COLLATE TSQL)",
                           ("@byIsn", byIsn ? 1 : 0), ("@isn", Arg(args, "ISN") ?? -1L), ("@mt", Arg(args, "MtISN") ?? -1L),
                           ("@unit", Arg(args, "QntUnitCode") ?? "")).FirstOrDefault();
            if (row == null)
            {
                Set(args, byIsn ? "MtISN" : "ISN", -1L);
                foreach (var output in args.Values.Where(p => p.Output && p.Value == null))
                {
                    output.Value = output.Type == SqlType.Text ? "" : output.Type == SqlType.Bit ? (object)false : output.Type.Tds == SqlType.DecimalN ? 0m : (object)0L;
                }
                return;
            }
            Set(args, "ISN", row[0]);
            Set(args, "MtISN", row[1]);
            Set(args, "QntUnitCode", row[2]);
            Set(args, "Coefficient", Values.ToDecimal(row[3]));
            Set(args, "SaleCurCode", row[4]);
            Set(args, "SalePrice", Values.ToDecimal(row[5]));
            Set(args, "SalePriceAMD", Values.ToDecimal(row[6]));
            Set(args, "IsBase", Values.ToBool(row[7]));
            Set(args, "Closed", Values.ToBool(row[8]));
        }

        /// <summary>
        /// An operation on a material row of an order: the row (order, material, price, unit and properties) is
        /// found, or made where the accounting allows it; the operation is stored and, where it affects the rest,
        /// the row's remainder moves (debit adds, credit takes), never below zero where the limit is checked.
        /// ERRORCODE 1: no such row; 2: not enough remainder. ROWID: the row, -1 on error.
        /// </summary>
        private static void StoreOrderOp(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            var key = new (string, object)[]
            {
                ("@order", Arg(args, "ORDERISN")), ("@mt", Arg(args, "MTISN")), ("@price", Arg(args, "PRICE")), ("@unit", Arg(args, "QNTUNITCODE") ?? ""),
                ("@g1", Arg(args, "GROUP1") ?? ""), ("@g2", Arg(args, "GROUP2") ?? ""), ("@g3", Arg(args, "GROUP3") ?? ""),
                ("@n1", Arg(args, "NUMBERPROPERTY1") ?? 0m), ("@n2", Arg(args, "NUMBERPROPERTY2") ?? 0m), ("@life", Arg(args, "LIFEDATE"))
            };
            var found = Rows(session, @"SELECT fROWID FROM ORDERROWID WHERE fORDERISN = @order AND fMTISN = @mt AND fPRICE = @price AND fQNTUNITCODE = @unit COLLATE TSQL
                                        AND fGROUP1 = @g1 COLLATE TSQL AND fGROUP2 = @g2 COLLATE TSQL AND fGROUP3 = @g3 COLLATE TSQL
                                        AND fNUMBERPROPERTY1 = @n1 AND fNUMBERPROPERTY2 = @n2 AND fLIFEDATE IS @life", key).FirstOrDefault();
            long rowId;
            if (found != null)
            {
                rowId = Values.ToLong(found[0]);
            }
            else if (Values.ToBool(Arg(args, "ALLOWCREATEID") ?? false))
            {
                rowId = Values.ToLong(Rows(session, "SELECT ifnull(max(fROWID), 0) + 1 FROM ORDERROWID")[0][0]);
                Rows(session, @"INSERT INTO ORDERROWID (fROWID, fORDERISN, fMTISN, fPRICE, fQNTUNITCODE, fGROUP1, fGROUP2, fGROUP3, fNUMBERPROPERTY1, fNUMBERPROPERTY2, fLIFEDATE, fENDDATE, fRPERSON, fOWN)
                                VALUES (@row, @order, @mt, @price, @unit, @g1, @g2, @g3, @n1, @n2, @life, @end, @person, @own)",
                     key.Concat(new (string, object)[] { ("@row", rowId), ("@end", Arg(args, "ENDDATE")), ("@person", Arg(args, "RESPONSIBLEPERSON") ?? ""), ("@own", Arg(args, "OWN") ?? false) }).ToArray());
            }
            else
            {
                Set(args, "ROWID", -1L);
                Set(args, "ERRORCODE", 1L);
                return;
            }

            string type = Values.ToText(Arg(args, "TYPE"));
            decimal quantity = Values.ToDecimal(Arg(args, "QUANTITY") ?? 0m) * (Values.ToText(Arg(args, "DBCR")) == "C" ? -1 : 1);
            if (Values.ToBool(Arg(args, "AFFECTREST") ?? false))
            {
                var rest = Rows(session, "SELECT fQUANTITY FROM ORDERREST WHERE fROWID = @row AND fTYPE = @type COLLATE TSQL", ("@row", rowId), ("@type", type)).FirstOrDefault();
                decimal remainder = (rest == null ? 0 : Values.ToDecimal(rest[0])) + quantity;
                if (remainder < 0 && Values.ToBool(Arg(args, "CHECKLIMIT") ?? false))
                {
                    Set(args, "ROWID", -1L);
                    Set(args, "ERRORCODE", 2L);
                    return;
                }
                Rows(session, "INSERT OR REPLACE INTO ORDERREST (fROWID, fTYPE, fQUANTITY) VALUES (@row, @type, @rest)", ("@row", rowId), ("@type", type), ("@rest", remainder));
            }
            Rows(session, @"INSERT INTO ORDERROWS (fROWID, fTYPE, fDATE, fBASE, fOP, fDBCR, fQUANTITY, fQNTUNITCODEOP, fQUANTITYOP, fPRICEOP, fCORROWID, fTRANS2, fSPEC)
                            VALUES (@row, @type, @date, @base, @op, @dbcr, @quantity, @unitop, @quantityop, @priceop, @cor, @trans2, @spec)",
                 ("@row", rowId), ("@type", type), ("@date", Arg(args, "DATE")), ("@base", Arg(args, "BASE")), ("@op", Arg(args, "OP")), ("@dbcr", Arg(args, "DBCR")),
                 ("@quantity", Arg(args, "QUANTITY") ?? 0m), ("@unitop", Arg(args, "QNTUNITCODEOP") ?? ""), ("@quantityop", Arg(args, "QUANTITYOP") ?? 0m),
                 ("@priceop", Arg(args, "PRICEOP") ?? 0m), ("@cor", Arg(args, "CORROWID") ?? -1L), ("@trans2", Arg(args, "TRANS2") ?? -1L), ("@spec", Arg(args, "SPEC") ?? ""));
            Set(args, "ROWID", rowId);
            Set(args, "ERRORCODE", 0L);
        }

        /// <summary>
        /// An operation on a service row of an order: the row (order, code, name, price within IgnSizeOfPrice)
        /// is found or made, and the operation stored. RowId: the row; ErrorCode 0.
        /// </summary>
        private static void StoreOrderHIOp(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            decimal price = Values.ToDecimal(Arg(args, "Price") ?? 0m);
            decimal tolerance = Values.ToDecimal(Arg(args, "IgnSizeOfPrice") ?? 0m);
            var found = Rows(session, @"SELECT fROWID FROM ORDERHIID WHERE fORDERISN = @order AND fCODE = @code COLLATE TSQL AND fNAME = @name COLLATE TSQL
                                        AND fPRICE BETWEEN @low AND @high",
                             ("@order", Arg(args, "OrderISN")), ("@code", Arg(args, "ObjectCode") ?? ""), ("@name", Arg(args, "ObjectName") ?? ""),
                             ("@low", price - tolerance), ("@high", price + tolerance)).FirstOrDefault();
            long rowId;
            if (found != null)
            {
                rowId = Values.ToLong(found[0]);
            }
            else
            {
                rowId = Values.ToLong(Rows(session, "SELECT ifnull(max(fROWID), 0) + 1 FROM ORDERHIID")[0][0]);
                Rows(session, @"INSERT INTO ORDERHIID (fROWID, fORDERISN, fCODE, fNAME, fQNTUNIT, fPRICE, fCUR, fENDDATE, fRPERSON)
                                VALUES (@row, @order, @code, @name, @unit, @price, @cur, @end, @person)",
                     ("@row", rowId), ("@order", Arg(args, "OrderISN")), ("@code", Arg(args, "ObjectCode") ?? ""), ("@name", Arg(args, "ObjectName") ?? ""),
                     ("@unit", Arg(args, "QntUnit") ?? ""), ("@price", price), ("@cur", Arg(args, "Cur") ?? ""), ("@end", Arg(args, "EndDate")),
                     ("@person", Arg(args, "ResponsiblePerson") ?? ""));
            }
            Rows(session, @"INSERT INTO ORDERHI (fROWID, fTYPE, fDATE, fBASE, fOP, fDBCR, fQUANTITY, fPRICEOP, fSUM, fSUID, fCORROWID, fSPEC)
                            VALUES (@row, @type, @date, @base, @op, @dbcr, @quantity, @priceop, @sum, @suid, @cor, @spec)",
                 ("@row", rowId), ("@type", Arg(args, "Type")), ("@date", Arg(args, "Date")), ("@base", Arg(args, "Base")), ("@op", Arg(args, "Op")),
                 ("@dbcr", Arg(args, "DbCr")), ("@quantity", Arg(args, "Quantity") ?? 0m), ("@priceop", Arg(args, "PriceOP") ?? 0m), ("@sum", Arg(args, "Sum") ?? 0m),
                 ("@suid", Arg(args, "SUID") ?? 0L), ("@cor", Arg(args, "CorRowId") ?? -1L), ("@spec", Arg(args, "Spec") ?? ""));
            Set(args, "RowId", rowId);
            Set(args, "ErrorCode", 0L);
        }

        /// <summary>
        /// The ISN of a folder element, NULL when there is none.
        /// </summary>
        private static void GetIsn(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            var row = Rows(session, "SELECT fISN FROM FOLDERS WHERE fFOLDERID = @folder COLLATE TSQL AND fKEY = @key COLLATE TSQL",
                           ("@folder", Arg(args, "FOLDERID") ?? ""), ("@key", Arg(args, "KEY") ?? "")).FirstOrDefault();
            Set(args, "ISN", row?[0]);
        }

        /// <summary>
        /// A fact of a contract: a work (W) or payment (P) on the contract, in its currency and in drams.
        /// </summary>
        private static void StoreContractFact(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            Rows(session, @"INSERT INTO CONTRHI (fTYPE, fDATE, fOBJECT, fCONTRTYPE, fWORKTYPE, fWORKCODE, fWORKNAME, fBASE, fDBCR, fOP, fQUANTITY, fQNTUNIT,
                                                 fSUM, fCONTRCUR, fCONTRSUM, fWORKPRICE, fDOCNUM, fCOMMENT, fSUID)
                            VALUES (@type, @date, @object, @contrtype, @worktype, @workcode, @workname, @base, @dbcr, @op, @quantity, @unit,
                                    @sum, @cur, @contrsum, @price, @docnum, @comment, @suid)",
                 ("@type", Arg(args, "TYPE")), ("@date", Arg(args, "DATE")), ("@object", Arg(args, "OBJECT")), ("@contrtype", Arg(args, "CONTRTYPE")),
                 ("@worktype", Arg(args, "WORKTYPE")), ("@workcode", Arg(args, "WORKCODE") ?? ""), ("@workname", Arg(args, "WORKNAME") ?? ""),
                 ("@base", Arg(args, "BASE")), ("@dbcr", Arg(args, "DBCR")), ("@op", Arg(args, "OP")), ("@quantity", Arg(args, "QUANTITY") ?? 0m),
                 ("@unit", Arg(args, "QNTUNIT") ?? ""), ("@sum", Arg(args, "SUM") ?? 0m), ("@cur", Arg(args, "CONTRCUR") ?? ""),
                 ("@contrsum", Arg(args, "CONTRSUM") ?? 0m), ("@price", Arg(args, "WORKPRICE") ?? 0m), ("@docnum", Arg(args, "DOCNUM") ?? ""),
                 ("@comment", Arg(args, "COMMENT") ?? ""), ("@suid", Arg(args, "SUID") ?? 0L));
        }

        /// <summary>
        /// Moves a contract's remainder of a work or payment: debit adds, credit takes.
        /// </summary>
        private static void UpdateContractRest(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            int sign = Values.ToText(Arg(args, "DBCR")) == "C" ? -1 : 1;
            var key = new (string, object)[]
            {
                ("@type", Arg(args, "TYPE")), ("@object", Arg(args, "OBJECT")), ("@worktype", Arg(args, "WORKTYPE")),
                ("@workcode", Arg(args, "WORKCODE") ?? ""), ("@cur", Arg(args, "CONTRCUR") ?? "")
            };
            Rows(session, "INSERT OR IGNORE INTO CONTRREST (fTYPE, fOBJECT, fWORKTYPE, fWORKCODE, fCONTRCUR) VALUES (@type, @object, @worktype, @workcode, @cur)", key);
            Rows(session, @"UPDATE CONTRREST SET fREM = fREM + @rem, fCONTRREM = fCONTRREM + @contrrem, fQUANTITY = fQUANTITY + @quantity
                            WHERE fTYPE = @type AND fOBJECT = @object AND fWORKTYPE = @worktype AND fWORKCODE = @workcode AND fCONTRCUR = @cur",
                 key.Concat(new (string, object)[]
                 {
                     ("@rem", sign * Values.ToDecimal(Arg(args, "REM") ?? 0m)), ("@contrrem", sign * Values.ToDecimal(Arg(args, "CONTRREM") ?? 0m)),
                     ("@quantity", sign * Values.ToDecimal(Arg(args, "QUANTITY") ?? 0m))
                 }).ToArray());
        }

        /// <summary>
        /// A contract's debt (works less payments, in the contract's currency) and its limit; LIMIT -1 when the
        /// contract has no limit stored.
        /// </summary>
        private static void ContractLimit(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            var limit = Rows(session, "SELECT fDEBTLIMIT FROM CONTRACTS WHERE fOBJECT = @object", ("@object", Arg(args, "OBJECT"))).FirstOrDefault();
            var debt = Rows(session, "SELECT ifnull(sum(CASE fTYPE WHEN 'W' THEN fCONTRREM ELSE -fCONTRREM END), 0) FROM CONTRREST WHERE fOBJECT = @object",
                            ("@object", Arg(args, "OBJECT")))[0][0];
            Set(args, "LIMIT", limit == null ? -1m : Values.ToDecimal(limit[0]));
            Set(args, "CONTRLIMIT", Values.ToDecimal(debt));
        }

        /// <summary>
        /// msdb.dbo.sp_send_dbmail: keeps the mail in sysmail_mailitems.
        /// </summary>
        private static void SendDbMail(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            if (Arg(args, "recipients") == null && Arg(args, "copy_recipients") == null && Arg(args, "blind_copy_recipients") == null)
            {
                throw new SqlError(14624, "At least one of the following parameters must be specified. \"@recipients, @copy_recipients, @blind_copy_recipients\".");
            }
            // The mail is only written to sysmail_mailitems and is never sent, and the profile is
            // not checked. SQL Server's procedure hands the item to Database Mail for delivery,
            // fails on an unknown profile and returns the new mailitem_id; none of that happens
            // here. Parameters other than the seven read here, such as attachments or a query, are
            // ignored.
            Rows(session, @"INSERT INTO sysmail_mailitems (profile_name, recipients, copy_recipients, blind_copy_recipients, subject, body, body_format)
                            VALUES (@profile, @to, @cc, @bcc, @subject, @body, @format)",
                 ("@profile", Arg(args, "profile_name")), ("@to", Arg(args, "recipients")), ("@cc", Arg(args, "copy_recipients")),
                 ("@bcc", Arg(args, "blind_copy_recipients")), ("@subject", Arg(args, "subject")), ("@body", Arg(args, "body")),
                 ("@format", Arg(args, "body_format")));
        }

        public static void Run(Session session, string name, List<Parameter> parameters, TokenWriter answer)
        {
            if (!All.TryGetValue(name, out var procedure))
            {
                throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
            }
            // Parameters sent without a name are dropped, and names that no procedure reads are
            // ignored. SQL Server instead binds unnamed parameters by position and rejects an
            // unknown name with error 8145. A leading @ is stripped and names match
            // case-insensitively, so "@ISN" and "isn" reach the same entry.
            var args = parameters.Where(p => !string.IsNullOrEmpty(p.Name)).ToDictionary(p => p.Name.TrimStart('@'), StringComparer.OrdinalIgnoreCase);
            procedure(session, args, answer);
        }
    }
}
