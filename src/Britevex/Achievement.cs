/*
 * The game's record of one achievement on the social service: its progress in percent (0 to
 * ProgressCompleted) and state. IsUpdatable tells whether a new progress is worth reporting.
 */
namespace Britevex
{
    public class Achievement
    {
        public const double ProgressCompleted = 100.0;

        public int Id { get; set; }
        public double Progress { get; set; }
        public AchievementState State { get; set; }

        /// <summary>
        /// True while the achievement is not complete and the given progress is beyond the known one.
        /// </summary>
        public bool IsUpdatable(double progress)
        {
            return Progress < ProgressCompleted && progress > Progress;
        }
    }
}
