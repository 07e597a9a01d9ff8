/*
 * Maps one row of the com table: an identity id, a port number, a kind from the ComData.KIND
 * constants and a port name.
 */
using SqlSugar;

namespace Ferment4Data.Models
{
    /// <summary>
    /// Id is filled by the database on insert, and ComData.ToAdd copies it back.
    /// </summary>
    [SugarTable("com")]
    public class ComModel
    {
        /// <summary>
        /// 通讯端ID
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// 端口编号
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int No { get; set; }
        /// <summary>
        /// 通讯口类型，0：控制器，1：质量，2：过程
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int Kind { get; set; }
        /// <summary>
        /// 通讯的名称
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Com { get; set; }
    }
}
