using System.Runtime.Serialization;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Policy settings of the FPS analyzer task (FpsConfig): the game-phase detection thresholds on the FPS signal.
    /// </summary>
    [DataContract]
    public class FpsDataConfig
    {
        [DataMember]
        public double non_game_phase_signal_threshold { get; set; }

        [DataMember]
        public double game_phase_fps_threshold { get; set; }

        [DataMember]
        public int signal_lookahead_num_samples { get; set; }

        [DataMember]
        public double game_phase_signal_detection { get; set; }

        [DataMember]
        public long min_time_ms_fgnd_app { get; set; }
    }
}
