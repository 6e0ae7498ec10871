// Stand-in for WPFSoundVisualizationLib, which no registry here serves: what a sound engine offers
// to the waveform view and to its owners.
using System;
using System.ComponentModel;

namespace WPFSoundVisualizationLib
{
    /// <summary>
    /// A sound player whose changes are reported by property name.
    /// </summary>
    public interface IWaveformPlayer : INotifyPropertyChanged
    {
        bool IsPlaying { get; }

        /// <summary>
        /// Length of the sound in seconds.
        /// </summary>
        double ChannelLength { get; }

        /// <summary>
        /// Play position in seconds.
        /// </summary>
        double ChannelPosition { get; }

        /// <summary>
        /// Peaks of the sound from start to end, left and right alternating, each 0 to 1; null
        /// while no sound is open.
        /// </summary>
        float[] WaveformData { get; }

        /// <summary>
        /// Play position as a time.
        /// </summary>
        TimeSpan CurrentTime { get; }
    }
}
