/*
 * Audio alert settings: a master switch, and four volumes paired with four audio files for lost
 * packets and for good, warning or critical latency. It also holds a stream URL, pitch
 * sensitivity, expected latency and a vibration flag.
 */
using System.Reflection;

namespace Seldevel.Model
{
    [Obfuscation(ApplyToMembers = true)]
    public interface IAudioSettings
    {
        bool PlayAudioAlerts { get; set; }
        float VolumeLostPacket { get; set; }
        float VolumeGoodLatency { get; set; }
        float VolumeWarningLatency { get; set; }
        float VolumeCriticalLatency { get; set; }
        string AudioFileGood { get; set; }
        string AudioFileWarning { get; set; }
        string AudioFileCritical { get; set; }
        string AudioFileLostPacket { get; set; }
        string AudioStreamUrl { get; set; }
        float PitchShiftSensitivity { get; set; }
        int ExpectedLatency { get; set; }
        bool VibrateLostPacket { get; set; }
    }
}
