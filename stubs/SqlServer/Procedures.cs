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
        };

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
