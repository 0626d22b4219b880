/*
 * Holds a player's name, auto-fire flag and Robots choice as plain read/write properties with no
 * checks; the empty constructor leaves them at their defaults of null, false and the zero Robots
 * value.
 */
namespace MeanMachines
{
    public class GamerInformation
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private bool autoFire;
        public bool AutoFire
        {
            get { return autoFire; }
            set { autoFire = value; }
        }

        private Robots robotIndex;
        public Robots RobotIndex
        {
            get { return robotIndex; }
            set { robotIndex = value; }
        }

        public GamerInformation()
        {
        }
    }
}
