/*
 * Maps one timing row linked to a ferment by FermentId, ordered by the integer StartTime.
 */
using SqlSugar;


namespace Ferment4Data.Models
{
    /// <summary>
    /// 定时器
    /// </summary>
    [SugarTable("timing")]
    public class TimingModel
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }

        /// <summary>
        /// Holds a ferment Id; TimingData filters on it.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int FermentId { get; set; }
        /// <summary>
        /// TimingData sorts on this value and compares it with a start value.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int StartTime { get; set; }
        /// <summary>
        /// 定时器类型
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int AutoType { get; set; }
        /// <summary>
        /// 自动控制器
        /// </summary>
        [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string Auto { get; set; }
    }
}
