/*
 * Marks a property or field as a table column and carries its name, priority, minimum width,
 * marker and value format.
 */
using System;

namespace GalrozaOne.Log;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class Log9TableCellAttribute : Attribute
{
    public string ColumnName { get; set; }
    public int ColumnPriority { get; set; }
    public int ColumnMinimumWidth { get; set; }
    public string ColumnMarker { get; set; }
    public string Format { get; set; }
}
