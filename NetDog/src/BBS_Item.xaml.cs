/*
 * User control with no code of its own beyond loading its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace NetDog
{
    /// <summary>
    /// BBS_Item.xaml 的交互逻辑
    /// </summary>
    public partial class BBS_Item : UserControl
    {
 

        public BBS_Item()
        {
            this.InitializeComponent();
        }
       
    }
}
