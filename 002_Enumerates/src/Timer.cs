namespace TALBETRA
{
    public interface ITimerUpdater
    {
        void Add(Timer timer);
        void Remove(Timer timer);
    }
}
