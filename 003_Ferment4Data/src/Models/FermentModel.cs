/*
 * Maps one ferment row with its port ids, PH address, weights and temperature settings. Switchs,
 * WaterOpt, RefluxOpt and TransportOpt hold JSON text, while the four ignored properties hold the
 * same data as objects. FermentData converts between the two forms on every read and write.
 */
using System.Collections.Generic;

using SqlSugar;
using Newtonsoft.Json;

namespace Ferment4Data.Models
{
    [SugarTable("ferment")]
    public class FermentModel
    {
        /// <summary>
        /// Filled by the database on insert; FermentData.ToAdd copies it back.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }

        /// <summary>
        /// 发酵罐号
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int No { get; set; }
        /// <summary>
        /// 控制器通讯口
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int CtrlId { get; set; }
        /// <summary>
        /// 质量采集通讯口
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int ScaleId { get; set; }
        /// <summary>
        /// 过程采集通讯口
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int CollectorId { get; set; }
        /// <summary>
        /// 输出数字口字符串表述
        /// </summary>
        [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string Switchs { get; set; }
        /// <summary>
        /// PH仪表通讯地址
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int PhAddr { get; set; }


        /// <summary>
        /// 底部重量
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double Bottom { get; set; }
        /// <summary>
        /// 物料总重
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double Volume { get; set; }


        /// <summary>
        /// 温度传感器安装高度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double HotLevel { get; set; }
        /// <summary>
        /// 自动温控方式
        /// </summary>
        /// <remarks>
        /// 0：不自动温控
        /// 1：自动加热或降温
        /// 2：自动加热
        /// 3：自动降温
        /// </remarks>
        [SugarColumn(IsNullable = true)]
        public int AutoHot { get; set; }
        /// <summary>
        /// 自动温控低值
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double HotLow { get; set; }
        /// <summary>
        /// 自动温控高值
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double HotHigh { get; set; }
        
        /// <summary>
        /// 自动加纯化水操作
        /// </summary>
        [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string WaterOpt { get; set; }
        /// <summary>
        /// 风冷操作
        /// </summary>
        [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string RefluxOpt { get; set; }
        /// <summary>
        /// 风冷转出操作
        /// </summary>
        [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string TransportOpt { get; set; }



        /// <summary>
        /// Ignored by SqlSugar, so this and the three lists below are never stored directly;
        /// FermentData serializes them into Switchs, WaterOpt, RefluxOpt and TransportOpt.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public Dictionary<string, int> SwitchDict { get; set; }
        [SugarColumn(IsIgnore = true)]
        public List<Opt> WaterOptList { get; set; }
        [SugarColumn(IsIgnore = true)]
        public List<Opt> RefluxOptList { get; set; }
        [SugarColumn(IsIgnore = true)]
        public List<Opt> TransportOptList { get; set; }

        /// <summary>
        /// One step in an action sequence; it exists only inside the JSON columns and has no table
        /// of its own.
        /// </summary>
        public class Opt
        {
            /// <summary>
            /// 继电器编码
            /// </summary>
            public string Code { get; set; }
            /// <summary>
            /// 操作：0：开启，1：关闭
            /// </summary>
            public int Option { get; set; }
            /// <summary>
            /// 动作后延迟秒数
            /// </summary>
            public double Delay { get; set; }
        }
    }
}
