/*
 * Maps DataRow values onto new objects by matching column names to public property names.
 * TableConvertToObject applies that row mapping to each row in table order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace Brisalin.IBOSS.PRD.Basics.Library
{
    /// <summary>
    /// 数据行与实体的转换
    /// </summary>
    public static class DataConvert
    {
        /// <summary>
        /// 数据行转为实体：同名（不分大小写）的列赋给公共属性，DBNull 保留默认值
        /// </summary>
        public static T DataRowConvertToObject<T>(DataRow dataRow) where T : new()
        {
            T entity = new T();
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                // IndexOf returns -1 when no column has the property's name. Such properties,
                // read-only ones and DBNull cells all keep the value set by the constructor.
                int index = dataRow.Table.Columns.IndexOf(property.Name);
                if (index < 0 || !property.CanWrite || dataRow[index] == DBNull.Value)
                {
                    continue;
                }
                // For int? the target type becomes int, so a decimal column value 5 is converted
                // to the int 5 before assignment. A value that cannot be converted, such as "abc"
                // to int, makes ChangeType throw.
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(entity, Convert.ChangeType(dataRow[index], type, CultureInfo.InvariantCulture));
            }
            return entity;
        }

        /// <summary>
        /// 数据表转为实体列表
        /// </summary>
        public static List<T> TableConvertToObject<T>(DataTable dataTable) where T : new()
        {
            List<T> list = new List<T>();
            // A null table gives an empty list instead of throwing.
            if (dataTable != null)
            {
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    list.Add(DataRowConvertToObject<T>(dataRow));
                }
            }
            return list;
        }
    }
}
