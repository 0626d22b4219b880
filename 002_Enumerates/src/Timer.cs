namespace TALBETRA
{
    public interface ITimerUpdater
    {
        void Add(Timer timer);
        void Remove(Timer timer);
    }
}
namespace TALBETRA
{
    /// <summary>
    /// Counts frames; its updater ticks it once a frame and it raises Alarm when the frames have passed.
    /// </summary>
    public class Timer
    {
        public delegate void TimerEventHandler(Timer sender);
        public event TimerEventHandler Alarm;

        int frames;
        int framesLeft;

        bool loop;
        public bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }
        bool isRunning;
        public bool IsRunning
        {
            get { return isRunning; }
            private set { isRunning = value; }
        }
        int index;
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public Timer(ITimerUpdater updater)
        {
            updater.Add(this);
        }

        public void Start(int frames)
        {
            this.frames = frames;
            framesLeft = frames;
            IsRunning = true;
        }
        public void Stop()
        {
            IsRunning = false;
        }
        public void Tick()
        {
            if (!IsRunning || --framesLeft > 0)
                return;
            //Cleared before the alarm, so that the alarm may start or stop the timer itself
            IsRunning = Loop;
            framesLeft = frames;
            if (Alarm != null)
                Alarm(this);
        }
    }
}
