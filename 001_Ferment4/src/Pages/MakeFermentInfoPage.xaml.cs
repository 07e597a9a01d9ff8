/*
 * Shows the settings of a running make-ferment job for one task: water weight, mix minutes,
 * transport yes/no and start time. The fields are written only when the job is running, is of the
 * MakeFerment kind and holds a MakeFermentAuto. Otherwise the earlier text stays.
 */
using Ferment4Core;
using Ferment4Core.Auto;
using System.Windows;
using System.Windows.Controls;

namespace Ferment4.Pages
{
    /// <summary>
    /// Interaction logic for MakeFermentInfoPage.xaml
    /// </summary>
    public partial class MakeFermentInfoPage : UserControl
    {
        public MakeFermentInfoPage()
        {
            InitializeComponent();
        }

        public void UpdateView(int taskId)
        {
            // taskId must be a valid index into TaskManager.Tasks.
            var task = TaskManager.Tasks[taskId];
            if (task.AutoJob.IsRunning && task.AutoJob.Kind == AutoKind.MakeFerment)
            {
                if (task.AutoJob.Auto is MakeFermentAuto auto)
                {
                    // f1 rounds to one decimal, so 12.345 kg shows as 12.3.
                    vWater.Text = string.Format("清水量：{0:f1}KG", auto.Data.WaterKg);
                    vMixMinute.Text = string.Format("混合时长：{0}分钟", auto.Data.MixMinute);
                    vIsTransport.Text = string.Format("输送：{0}", auto.Data.AutoTransport ? "是" : "否");
                    vStartTime.Text = string.Format("开始时间：{0}", auto.StartTime);
                }
            }
        }
    }
}
