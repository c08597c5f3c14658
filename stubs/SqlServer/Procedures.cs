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
            ["sp_send_dbmail"] = SendDbMail
        };

        private static object Arg(Dictionary<string, Parameter> args, string name)
        {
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
        /// msdb.dbo.sp_send_dbmail: keeps the mail in sysmail_mailitems.
        /// </summary>
        private static void SendDbMail(Session session, Dictionary<string, Parameter> args, TokenWriter answer)
        {
            if (Arg(args, "recipients") == null && Arg(args, "copy_recipients") == null && Arg(args, "blind_copy_recipients") == null)
            {
                throw new SqlError(14624, "At least one of the following parameters must be specified. \"@recipients, @copy_recipients, @blind_copy_recipients\".");
            }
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
            var args = parameters.Where(p => !string.IsNullOrEmpty(p.Name)).ToDictionary(p => p.Name.TrimStart('@'), StringComparer.OrdinalIgnoreCase);
            procedure(session, args, answer);
        }
    }
}
