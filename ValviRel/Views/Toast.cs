/*
 * Shows a short message as a semi-transparent overlay on a shared panel and removes it after a
 * delay. TargetPanel must be set before Show is called; without a panel or a running Application
 * nothing appears. Show marshals to the UI thread, where show builds a canvas holding a bordered
 * text block with a copy context menu. A background thread then sleeps and removes that canvas
 * through the panel's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace ValviRel.Views
{
    public class Toast
    {
        private string _message;

        /// <summary>
        /// Shared by every toast; a toast shown while this is null is dropped.
        /// </summary>
        public static Panel TargetPanel { get; set; }

        public Toast(String message)
        {
            _message = message;
        }

        public static Toast MakeText(String message)
        {
            return new Toast(message);
        }

        public void SetUIElement(UIElement element)
        { }

        public void Show(int milliSeconds = 4000)
        {
            if (Application.Current != null)
            {
                // Invoke blocks the calling thread until the overlay has been added.
                Application.Current.Dispatcher.Invoke(new Action(() => show(milliSeconds)));
            }
        }

        private void show(int milliSeconds)
        {
            if (TargetPanel != null)
            {
                Canvas canvas = new Canvas();
                Panel.SetZIndex(canvas, 33);

                TextBlock textBlock = new TextBlock
                {
                    TextWrapping = TextWrapping.WrapWithOverflow,
                    Text = _message,
                    FontSize = 16,
                    Foreground = Brushes.White,
                };
                textBlock.MaxWidth = 400;

                Border border = new Border();
                border.BorderBrush = Brushes.White;
                border.BorderThickness = new Thickness(1);
                border.Background = new SolidColorBrush(Color.FromArgb(200, 0, 0, 0));

                var copyMenu = new MenuItem { Header = "コピー" };
                copyMenu.Click += (s, _args) =>
                {
                    Clipboard.SetData(DataFormats.Text, _message);
                };
                border.ContextMenu = new ContextMenu();
                border.ContextMenu.Items.Add(copyMenu);

                // The border is placed an eighth of the panel height down, with its left edge at
                // the horizontal centre; for example, an 800×600 panel puts it at left 400, top
                // 75.
                Canvas.SetTop(border, TargetPanel.ActualHeight / 8);
                Canvas.SetLeft(border, TargetPanel.ActualWidth / 2);
                border.Padding = new Thickness(10);
                border.Child = textBlock;
                canvas.Children.Add(border);
                TargetPanel.Children.Add(canvas);

                // A separate thread does the waiting so the UI thread stays free. The removal is
                // sent back through the dispatcher because the panel may only be changed on its
                // own thread.
                new System.Threading.Thread(() =>
                {
                    System.Threading.Thread.Sleep(milliSeconds);
                    TargetPanel.Dispatcher.Invoke(new Action(() => TargetPanel.Children.Remove(canvas)));
                }).Start();
            }
        }
    }
}
