/*
 * Flips Status whenever the milliseconds fed to update add up to the interval set at construction;
 * Count exposes the running total.
 */
namespace GameMachine
{
    public class cBlinker
    {
        
        private short _elapsedMilliseconds;
        public short Count
        {
            get { return _elapsedMilliseconds; }
            set { _elapsedMilliseconds = value; }
        }

        public bool Status { get; set; }

        private short targetMilliseconds;

        public cBlinker(short blinkInterval)
        {
            targetMilliseconds = blinkInterval;
        }


        public void update(short elapsedMilliseconds)
        {
            _elapsedMilliseconds += elapsedMilliseconds;

            if (_elapsedMilliseconds >= targetMilliseconds)
            {
                // Overshoot is dropped: with a 500 ms interval and 16 ms steps, Status flips at
                // 512 and the total restarts from 0, not 12.
                _elapsedMilliseconds = 0;
                this.Status = !Status;
            }
        }
    }
}
