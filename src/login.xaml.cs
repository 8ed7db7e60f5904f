/*
 * Lets the user pick an installed build and launch it. On load it scans installed builds and
 * restores the last saved choice from a file or the registry, depending on the mode field. If that
 * fails it falls back to the last scanned build, then fills the combo box. Selection changes swap
 * in the matching scanned instance. Confirming runs Execute, and every close saves the current
 * choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ClientRevitLaunch
{
    /// <summary>
    /// Chooses where the selection is loaded on start and saved on close.
    /// </summary>
    enum AppType { file = 1, registry = 2 };

    public partial class Login : Window
    {
        YSFRVersion mVersion = new YSFRVersion();
        AppType mAppType = AppType.file;

        public Login()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            System.Collections.Generic.List<YSFRVersion> version_all = YSFRVersions.Get(); // 当前安装的所有版本
            if (version_all.Count != 0)
            {
                if (mAppType == AppType.file)
                {
                    mVersion.FromFile();
                }
                else if (mAppType == AppType.registry)
                {
                    mVersion.FromRegistry();
                }

                // Equals compares text, so a saved choice is kept only if it matches an installed
                // build; otherwise it is reset.
                if (!version_all.Contains(mVersion))
                {
                    mVersion = new YSFRVersion();
                }

                // Reached only with a non-empty list, so the fallback index is in range.
                if (!mVersion.IsValid())
                {
                    mVersion = version_all[version_all.Count - 1];  // 如果最终没得到可用版本，则赋值为最高版本
                }
            }
            else
            {
                MessageBox.Show("未发现任一版本的YJK_SSDS_ForRevit程序！", "警告");
            }

            // Skipped when nothing is installed, which leaves the box empty and mVersion invalid,
            // so Execute does nothing.
            if (mVersion.IsValid())
            {
                foreach (YSFRVersion v in version_all)  // 设置滚动信息
                {
                    mComboBox.Items.Add(v.ToString());
                }
                // Items were added in list order, so the selected index lines up with the cached
                // list read in OnSelectionChanged.
                mComboBox.SelectedValue = mVersion.ToString();  // 触发 OnSelectionChanged 事件
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            if (mAppType == AppType.file)
            {
                // Runs on every close, including the X button and Escape, so an unlaunched choice
                // is saved too.
                mVersion.ToFile();
            }
            else if (mAppType == AppType.registry)
            {
                mVersion.ToRegistry();
            }
        }

        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Close afterwards raises OnClosed, which saves the launched choice.
            mVersion.Execute();
            Close();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replaces mVersion with the cached instance at the chosen position.
            YSFRVersions.GetByIndex(mComboBox.SelectedIndex, ref mVersion);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Lets the window be dragged from anywhere while the left button is held.
                DragMove();
            }

            base.OnMouseDown(e);
        }

        private void OnButtonXClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter and Escape act as the OK and X buttons by raising their Click events.
                mButtonOK.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            else if (e.Key == Key.Escape)
            {
                mButtonX.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }

            base.OnKeyDown(e);
        }
    }
}
