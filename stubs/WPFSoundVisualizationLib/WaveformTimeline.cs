// Stand-in for WPFSoundVisualizationLib's WaveformTimeline, which no registry here serves: draws
// the player's waveform across the control's width, with a line at the play position.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFSoundVisualizationLib
{
    /// <summary>
    /// Shows the waveform of a registered player: left peaks above the middle, right peaks below,
    /// in Foreground, and the play position as a red line.
    /// </summary>
    public class WaveformTimeline : Control
    {
        private IWaveformPlayer _soundPlayer;

        public void RegisterSoundPlayer(IWaveformPlayer soundPlayer)
        {
            if (_soundPlayer != null)
            {
                _soundPlayer.PropertyChanged -= soundPlayer_PropertyChanged;
            }
            _soundPlayer = soundPlayer;
            _soundPlayer.PropertyChanged += soundPlayer_PropertyChanged;
            InvalidateVisual();
        }

        private void soundPlayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The player may report from its own thread.
            Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Background != null)
            {
                drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
            }
            if (_soundPlayer == null)
            {
                return;
            }

            double middle = ActualHeight / 2;
            float[] data = _soundPlayer.WaveformData;
            if (data != null && data.Length >= 2)
            {
                int count = data.Length / 2;
                double step = ActualWidth / count;
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(new Point(0, middle), true, true);
                    for (int i = 0; i < count; i++)
                    {
                        context.LineTo(new Point(i * step, middle - data[2 * i] * middle), false, false);
                    }
                    for (int i = count - 1; i >= 0; i--)
                    {
                        context.LineTo(new Point(i * step, middle + data[2 * i + 1] * middle), false, false);
                    }
                }
                geometry.Freeze();
                drawingContext.DrawGeometry(Foreground, null, geometry);
            }

            if (_soundPlayer.ChannelLength > 0)
            {
                double x = ActualWidth * _soundPlayer.ChannelPosition / _soundPlayer.ChannelLength;
                drawingContext.DrawLine(new Pen(Brushes.Red, 1), new Point(x, 0), new Point(x, ActualHeight));
            }
        }
    }
}
