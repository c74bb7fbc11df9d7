using System.Globalization;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Utility;
using OfficeOpenXml;
using OfficeOpenXml.Table;

namespace GalrozaOne.Backup.Core.Report.Utility;

/// <summary>
/// Fills the spreadsheet templates of reports: "{name}" placeholders in cells, and the rows of their tables.
/// </summary>
public static class ExcelUtility
{
    /// <summary>
    /// Creates an empty package (a template is then loaded in it).
    /// </summary>
    public static ExcelPackage CreateExcelPackage() => new();

    /// <summary>
    /// Names the brand as author of the workbook.
    /// </summary>
    public static void PrepareAuthor(this ExcelPackage excelPackage, BrandingConfiguration brandingConfiguration)
    {
        if (brandingConfiguration is null)
            return;
        excelPackage.Workbook.Properties.Author = brandingConfiguration.ProductName;
        excelPackage.Workbook.Properties.Company = brandingConfiguration.BrandName;
    }

    /// <summary>
    /// Replaces the "{name}" placeholders of the worksheet's text cells with the named parameters.
    /// </summary>
    public static void PrepareGlobal(this ExcelWorksheet worksheet, IDictionary<string, object?> namedParameters, CultureInfo cultureInfo)
    {
        foreach (var cell in worksheet.Cells)
            if (cell.Value is string text && text.Contains('{'))
                cell.Value = text.Format(namedParameters, cultureInfo);
    }

    /// <summary>
    /// Writes the rows (one value a column) under the table's header, at most <paramref name="maximumLines"/>,
    /// and stretches the table over them.
    /// </summary>
    public static void Fill(this ExcelTable table, IEnumerable<IReadOnlyList<object?>> rows, CultureInfo cultureInfo, int maximumLines)
    {
        var worksheet = table.WorkSheet;
        var address = table.Address;
        var row = address.Start.Row + (table.ShowHeader ? 1 : 0);
        var firstRow = row;
        foreach (var values in rows.Take(maximumLines))
        {
            for (var column = 0; column < values.Count && address.Start.Column + column <= address.End.Column; column++)
            {
                var value = values[column];
                var cell = worksheet.Cells[row, address.Start.Column + column];
                cell.Value = value is DateTimeOffset dateTimeOffset ? dateTimeOffset.LocalDateTime : value;
                if (value is DateTime or DateTimeOffset)
                    cell.Style.Numberformat.Format = cultureInfo.DateTimeFormat.ShortDatePattern + " " + cultureInfo.DateTimeFormat.LongTimePattern;
            }
            row++;
        }
        // a table keeps at least one data row
        var lastRow = Math.Max(row - 1, firstRow);
        var reference = new ExcelAddress(address.Start.Row, address.Start.Column, lastRow, address.End.Column).Address;
        var tableElement = table.TableXml.DocumentElement!;
        tableElement.SetAttribute("ref", reference);
        tableElement["autoFilter", tableElement.NamespaceURI]?.SetAttribute("ref", reference);
    }
}
