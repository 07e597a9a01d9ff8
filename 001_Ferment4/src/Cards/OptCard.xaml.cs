/*
 * Shows one switch option's name and delay on a WPF card and lets the user edit the delay on a
 * numeric keypad. SetData must run first, because it stores the ferment, its option list and the
 * chosen option that the keypad callback later reads. On Ok, the callback writes the value into
 * the matching list entry and the chosen option, then passes the ferment to FermentData.ToEdit.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DmUI;
using Ferment4Data;
using Ferment4Data.Models;

namespace Ferment4.Cards
{
    public partial class OptCard : UserControl
    {
        private FermentModel mFerment;
        private List<FermentModel.Opt> mOptList;
        private FermentModel.Opt mOpt;
        public OptCard()
        {
            InitializeComponent();
        }

        private void setKeyboard(UIElement control, int place,double min,double max)
        {
            NumKey key = new NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.SetControl(new System.Windows.Forms.Control());
            key.Ok += (s, w) =>
            {
                (control as TextBlock).Text = w.ToString();
                
                // Only the first entry whose Code and Option both match is updated; if none
                // matches, the shown text changes but nothing is saved.
                foreach(var t in mOptList)
                {
                    if(t.Code==mOpt.Code && t.Option == mOpt.Option)
                    {
                        t.Delay = w;
                        mOpt.Delay = w;
                        FermentData.ToEdit(mFerment);
                        break;
                    }
                }
                key.Close();
            };
            key.ShowDialog();
        }

        public void SetData(FermentModel ferment,List<FermentModel.Opt> optList, FermentModel.Opt opt)
        {
            mFerment = ferment;
            mOptList = optList;
            mOpt = opt;

            vTitle.Text = ViewHelper.GetSwitchName(opt.Code);
            vWaitSecond.Text = mOpt.Delay.ToString();
        }


        private void vWaitSecond_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The tapped TextBlock is passed on so the callback can write the accepted value back
            // into it.
            setKeyboard(sender as UIElement, 2,0,99);
        }
    }
}
