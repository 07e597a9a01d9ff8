/*
 * Maps one config row; Key is the primary key, so the table holds at most one value per key.
 */
using SqlSugar;

namespace Ferment4Data.Models
{
    [SugarTable("config")]
    public class ConfigModel
    {
        /// <summary>
        /// 配置项键
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, ColumnDescription = "配置键")]
        public string Key { get; set; }
        /// <summary>
        /// 配置项值
        /// </summary>
        [SugarColumn(ColumnDescription = "配置值", IsNullable = true)]
        public string Value { get; set; }
    }
}
