// Stand-in for the ExcelDataReader.DataSet package: AsDataSet and its configuration, as the program uses them.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    /// <summary>
    /// Unlike the library's class, which also offers filters and a column-name prefix, this stub
    /// has only UseHeaderRow.
    /// </summary>
    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        // Each sheet becomes a table; with UseHeaderRow its first row gives the column names.
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataSet = new DataSet();
            reader.Reset();
            do
            {
                var conf = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                var tabla = new DataTable(reader.Name);
                bool primera = true;
                while (reader.Read())
                {
                    for (int i = tabla.Columns.Count; i < reader.FieldCount; i++)
                    {
                        string nombre = primera && conf.UseHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                        if (string.IsNullOrEmpty(nombre) || tabla.Columns.Contains(nombre)) nombre = "Column" + i;
                        tabla.Columns.Add(nombre, typeof(object));
                    }
                    if (primera && conf.UseHeaderRow)
                    {
                        primera = false;
                        continue;
                    }
                    primera = false;
                    var fila = tabla.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                        fila[i] = reader.GetValue(i) ?? DBNull.Value;
                    tabla.Rows.Add(fila);
                }
                dataSet.Tables.Add(tabla);
            } while (reader.NextResult());
            return dataSet;
        }
    }
}
