// Part of the Wages web service stand-in: a one-page PDF with the calculation sheet's heading lines.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace WagesServiceStub
{
    public static class CalcSheetPdf
    {
        public static byte[] Create(string employeeNumber, int year, int month)
        {
            var lines = new[]
            {
                "Calculation sheet",
                "Employee: " + employeeNumber.Trim(),
                "Year: " + year.ToString(CultureInfo.InvariantCulture),
                "Month: " + month.ToString(CultureInfo.InvariantCulture)
            };
            var content = new StringBuilder("BT /F1 14 Tf 72 760 Td 20 TL\n");
            foreach (string line in lines)
            {
                content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            }
            content.Append("ET\n");

            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Length {Encoding.ASCII.GetByteCount(content.ToString())} >>\nstream\n{content}endstream"
            };

            var pdf = new MemoryStream();
            var offsets = new List<long>();
            void Write(string text)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                pdf.Write(bytes, 0, bytes.Length);
            }
            Write("%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Position);
                Write($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            long xref = pdf.Position;
            Write($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (long offset in offsets)
            {
                Write($"{offset:D10} 00000 n \n");
            }
            Write($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return pdf.ToArray();
        }
    }
}
