/*
 * Static helpers that turn stored codes into Chinese display names and convert times of day
 * between total minutes and hours and minutes. Every name lookup starts from an empty string and
 * returns it unchanged for any code it does not map, so callers get blank text rather than an
 * error. GetHour and GetMinute split a minute count that GetTime builds back up.
 */
using Ferment4Core.Auto;
using Ferment4Data;

namespace Ferment4
{
    /// <summary>
    /// Holds no state; every member is static and depends only on its arguments.
    /// </summary>
    public class ViewHelper
    {
        /// <summary>
        /// 解析通讯类型
        /// </summary>
        public static string GetComKind(int kind)
        {
            // There is no default case, so any kind other than 0, 1 or 2 returns an empty string.
            string result = string.Empty;
            switch (kind)
            {
                // These indexes match the order of the kind items added in the ComSave dialog.
                case ComData.KIND_CTRL:
                    result = "控制";
                    break;
                case ComData.KIND_SCALE:
                    result = "称重";
                    break;
                case ComData.KIND_COLLECTOR:
                    result = "采集";
                    break;
            }
            return result;
        }


        /// <summary>
        /// 解析阀门名称
        /// </summary>
        public static string GetSwitchName(string code)
        {
            // Codes must match exactly, case included, so "out" or "Pump" return an empty string.
            string result = string.Empty;
            switch (code)
            {
                case "OUT":
                    result = "出口阀";
                    break;
                case "PUMP":
                    result = "泵";
                    break;
                case "REFLUX":
                    result = "回流阀";
                    break;
                case "STIR":
                    result = "搅拌";
                    break;
                case "TRANSPORT":
                    result = "输送阀";
                    break;
                case "WATER":
                    result = "加水阀";
                    break;
            }
            return result;
        }

        /// <summary>
        /// 获取工作类型名称
        /// </summary>
        /// <param name="kind">工作类型</param>
        /// <returns></returns>
        public static string GetAutoName(AutoKind kind)
        {
            string result = string.Empty;
            switch (kind)
            {
                // Any AutoKind other than None or MakeFerment falls to default and returns an empty
                // string.
                case AutoKind.None:
                    result = "无";
                    break;
                case AutoKind.MakeFerment:
                    result = "制作发酵水";
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 获取定时工作类型名称
        /// </summary>
        /// <param name="autoType">工作类型</param>
        /// <returns></returns>
        public static string GetTimingAuto(int autoType)
        {
            string result = string.Empty;
            switch (autoType)
            {
                // 0 is the only mapped timing type and gets the same name that GetAutoName gives
                // AutoKind.MakeFerment.
                case TimingData.TYPE_MAKE_FERMENT:
                    result = "制作发酵水";
                    break;
             
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 获取制作下发明细详情
        /// </summary>
        /// <param name="step">下发类型</param>
        public static string GetMakeFeedStep(MakeFermentAutoStep step)
        {
            // Each step maps to a short label; any value not listed here returns an empty string.
            string result = string.Empty;
            switch (step)
            {
                case MakeFermentAutoStep.Start:
                    result = "开始";
                    break;
                case MakeFermentAutoStep.Water:
                    result = "加水";
                    break;
                case MakeFermentAutoStep.Mix:
                    result = "混合";
                    break;
                case MakeFermentAutoStep.Transport:
                    result = "输送";
                    break;
                case MakeFermentAutoStep.Stop:
                    result = "结束";
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 获取小时信息
        /// </summary>
        /// <param name="startTime">开始时间（分钟）</param>
        /// <returns>小时信息</returns>
        public static int GetHour(int startTime)
        {
            // Integer division drops the remainder: 605 minutes gives hour 10.
            return startTime / 60;
        }

        /// <summary>
        /// 获取分钟信息
        /// </summary>
        /// <param name="startTime">开始时间（分钟）</param>
        /// <returns>分钟信息</returns>
        public static int GetMinute(int startTime)
        {
            // 605 minutes gives minute 5; for a negative input C# keeps the sign, so -5 gives -5
            // here and 0 from GetHour.
            return startTime % 60;
        }

        /// <summary>
        /// 获取时间
        /// </summary>
        /// <param name="hour">小时</param>
        /// <param name="minute">分钟</param>
        /// <returns>时间(分钟)</returns>
        public static int GetTime(int hour, int minute)
        {
            // GetTime(10, 5) gives 605, reversing the two helpers above; nothing checks ranges, so
            // GetTime(1, 75) gives 135, the same value as GetTime(2, 15).
            return hour * 60 + minute;
        }
    }
}
