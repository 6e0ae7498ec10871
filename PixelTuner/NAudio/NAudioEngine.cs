using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Common.ViewModel;
using NAudio.Wave;
using WPFSoundVisualizationLib;

namespace NAudio
{
    /// <summary>
    /// Plays a document's sound file. While playing, ChannelPosition is raised every 50 ms from
    /// the thread that made the engine.
    /// </summary>
    public class NAudioEngine : ViewModelBase, IWaveformPlayer
    {
        /// <summary>
        /// Number of left/right peak pairs read for the waveform.
        /// </summary>
        private const int WaveformPoints = 2000;

        private AudioFileReader _reader;
        private WaveOutEvent _waveOut;
        private DispatcherTimer _positionTimer;
        private double _channelPosition;
        private double _channelLength;
        private float[] _waveformData;

        public NAudioEngine()
        {
            _positionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            _positionTimer.Tick += positionTimer_Tick;
        }

        /// <summary>
        /// The position Stop returns to: the start of the sound.
        /// </summary>
        public double InitialChannelPosition { get; }

        /// <summary>
        /// Play position in seconds; setting it moves playback there.
        /// </summary>
        public double ChannelPosition
        {
            get { return _channelPosition; }
            set
            {
                _channelPosition = value;
                if (_reader != null)
                {
                    _reader.CurrentTime = TimeSpan.FromSeconds(value);
                }
                RaisePropertyChanged("ChannelPosition");
            }
        }

        public TimeSpan CurrentTime
        {
            get { return TimeSpan.FromSeconds(_channelPosition); }
        }

        public double ChannelLength
        {
            get { return _channelLength; }
            private set { _channelLength = value; RaisePropertyChanged("ChannelLength"); }
        }

        public float[] WaveformData
        {
            get { return _waveformData; }
            private set { _waveformData = value; RaisePropertyChanged("WaveformData"); }
        }

        public bool IsPlaying
        {
            get { return _waveOut != null && _waveOut.PlaybackState == PlaybackState.Playing; }
        }

        public bool CanPlay
        {
            get { return _waveOut != null && !IsPlaying; }
        }

        public bool CanPause
        {
            get { return IsPlaying; }
        }

        public bool CanStop
        {
            get { return _waveOut != null && _waveOut.PlaybackState != PlaybackState.Stopped; }
        }

        /// <summary>
        /// Replaces any open sound with the file at path and reads its waveform.
        /// </summary>
        public void OpenFile(string path)
        {
            Stop();
            if (_waveOut != null)
            {
                _waveOut.Dispose();
                _reader.Dispose();
            }

            _reader = new AudioFileReader(path);
            _waveOut = new WaveOutEvent();
            _waveOut.PlaybackStopped += waveOut_PlaybackStopped;
            _waveOut.Init(_reader);

            ChannelLength = _reader.TotalTime.TotalSeconds;
            WaveformData = ReadPeaks(path);
            ChannelPosition = InitialChannelPosition;
            RaiseStateChanged();
        }

        public void Play()
        {
            if (CanPlay)
            {
                _waveOut.Play();
                _positionTimer.Start();
                RaiseStateChanged();
            }
        }

        public void Pause()
        {
            if (CanPause)
            {
                _waveOut.Pause();
                _positionTimer.Stop();
                RaiseStateChanged();
            }
        }

        public void Stop()
        {
            if (_waveOut != null)
            {
                _waveOut.Stop();
                _positionTimer.Stop();
                ChannelPosition = InitialChannelPosition;
                RaiseStateChanged();
            }
        }

        private void positionTimer_Tick(object sender, EventArgs e)
        {
            _channelPosition = _reader.CurrentTime.TotalSeconds;
            RaisePropertyChanged("ChannelPosition");
        }

        /// <summary>
        /// At the end of the sound playback stops by itself; the position then goes back too.
        /// </summary>
        private void waveOut_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (_positionTimer.IsEnabled)
            {
                Stop();
            }
        }

        private void RaiseStateChanged()
        {
            RaisePropertyChanged("IsPlaying");
            RaisePropertyChanged("CanPlay");
            RaisePropertyChanged("CanPause");
            RaisePropertyChanged("CanStop");
            // Commands bound to the engine ask CanExecute again at once, not at the next input.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The loudest left and right sample of each of WaveformPoints equal parts of the file.
        /// </summary>
        private static float[] ReadPeaks(string path)
        {
            using (var reader = new AudioFileReader(path))
            {
                int channels = reader.WaveFormat.Channels;
                long frames = reader.Length / (reader.WaveFormat.BitsPerSample / 8) / channels;
                var buffer = new float[Math.Max(1, frames / WaveformPoints) * channels];
                var peaks = new List<float>();
                int read;
                while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    float left = 0, right = 0;
                    for (int i = 0; i + channels <= read; i += channels)
                    {
                        left = Math.Max(left, Math.Abs(buffer[i]));
                        right = Math.Max(right, Math.Abs(buffer[i + channels - 1]));
                    }
                    peaks.Add(left);
                    peaks.Add(right);
                }
                return peaks.ToArray();
            }
        }
    }
}
