/*
 * Paces frame transmissions against a target frame rate using stopwatches and a ring buffer of
 * recent transmission times. SetFrameTimeTargetAndBufferSize must run first, since it sizes the
 * arrays and sets the frame time. A cycle restarts the total stopwatch, sends, records the elapsed
 * time with SetTransmissionTimeTotal, then asks a GetSleepTime method how long to wait; both fold
 * the last recorded time into the running average first. Per-packet setters feed
 * CalculateAndLogTotalTransmissionTimes.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace QuavaVex.Services.DAO
{
    [Serializable]
    public class TransmissionFrameTimeKeeper
    {
        /// <summary>
        /// Ring buffer with one slot per frame of the target rate, seeded with the safe
        /// transmission time so the average starts near it.
        /// </summary>
        private long[] _previousTransmissionTimes;

        private double _averageTransmissionTimes;

        private readonly Stopwatch _stopwatchTotal = new Stopwatch();
        private Stopwatch _stopwatchSequence = new Stopwatch();
        private Stopwatch _stopwatchSequenceTransmissionTimes = new Stopwatch();

        private DateTime _timeLastDisplayTransmissionStart = DateTime.Now;
        private DateTime _timeLastDisplayTransmissionEnd = DateTime.Now;
        private TimeSpan _timeSpanLastDisplayTransmissionEnd = TimeSpan.Zero;

        private double _transmissionTimeDifference;

        private float _frameTimeTarget = 33.33f;
        private int _frameRateTarget = 30;

        private int _previousTransmissionTimesIndex;
        private long _transmissionTimeLast;
        private int _packetsPerTransmission = 1;
        
        /// <summary>
        /// 90% of the frame time truncated to whole milliseconds: 30 fps gives 33.33 ms and then
        /// 29.
        /// </summary>
        private float _safeTotalTransmissionTime;
        private long _timeToFrameTimeTarget;
        
        private int[] _waitTimes;
        private long[] _totalTimesAtEachPacketAfterTransmission;
        private long[] _transmissionTimesForEachPacket;
        private long[] _totalTimesForEachPacket;
        private int _totalWaitTime;
        private long _totalElapsedTransmissionTime;

        private uint _lastFrameCount = uint.MaxValue;

        public void RestartStopwatchTotalTime()
        {
            _stopwatchTotal.Restart();
        }
        
        public void RestartStopwatchForTransmissionSequence()
        {
            _stopwatchSequence.Restart();
        }
        
        public void RestartStopwatchForPacketTransmission()
        {
            _stopwatchSequenceTransmissionTimes.Restart();
        }
        
        public void SetFrameTimeTargetAndBufferSize(int frameRate, int packetsPerTransmission)
        {
            _frameRateTarget = frameRate;
            _frameTimeTarget = 1000f / _frameRateTarget;
            _safeTotalTransmissionTime = (long)(_frameTimeTarget * 0.9f);
            _previousTransmissionTimes = Enumerable.Repeat((long)_safeTotalTransmissionTime,_frameRateTarget).ToArray();
            _averageTransmissionTimes = 0;
            _transmissionTimeDifference = 0;
            _previousTransmissionTimesIndex = 0;
            _transmissionTimeLast = 0;
            _packetsPerTransmission = packetsPerTransmission;
            _waitTimes = new int[packetsPerTransmission];
            _totalTimesAtEachPacketAfterTransmission = new long[packetsPerTransmission];
            _transmissionTimesForEachPacket = new long[packetsPerTransmission];
            _totalTimesForEachPacket = new long[packetsPerTransmission];
        }
        
        public long GetSleepTimeUntilNextTransmissionStart()
        {
            UpdateTransmissionTimeAverage();
            // At 30 fps, 10 ms elapsed plus a 2 ms difference gives 12, so the sleep is 33.33 - 12
            // = 21.33, returned as 21; anything past the frame time clamps to a sleep of 0.
            var timeToFrameTimeTarget = Math.Clamp(_stopwatchTotal.ElapsedMilliseconds + _transmissionTimeDifference, 0, _frameTimeTarget);
            _timeToFrameTimeTarget = (long)Math.Clamp(_frameTimeTarget - timeToFrameTimeTarget, 0, _frameTimeTarget);
            
            return _timeToFrameTimeTarget;
        }

        private void UpdateTransmissionTimeAverage()
        {
            // The difference is taken against the previous call's average, before it is
            // recomputed, and is never negative.
            _transmissionTimeDifference = Math.Clamp(_transmissionTimeLast - _averageTransmissionTimes, 0, double.MaxValue);
            _averageTransmissionTimes = _previousTransmissionTimes.Average();

            // A time is stored only if its slot is zero or its difference is under 1.5 times the
            // new average: with an average of 29, a 40 ms send (difference 11) is kept, while an
            // 80 ms send (51 against 43.5) is skipped and the index stays.
            if (_previousTransmissionTimes[_previousTransmissionTimesIndex] == 0
                || _transmissionTimeDifference < _averageTransmissionTimes * 1.5)
            {
                _previousTransmissionTimes[_previousTransmissionTimesIndex] = _transmissionTimeLast;
                _previousTransmissionTimesIndex++;

                if (_previousTransmissionTimesIndex >= _previousTransmissionTimes.Length)
                    _previousTransmissionTimesIndex = 0;
            }
        }

        public long GetSleepTimeWithDateTimes(uint timeSinceBufferSwap, uint frameCount)
        {
            // Reduces the time since the swap to its position inside the current frame, truncated:
            // 50 ms at 30 fps gives 16; the second modulo below leaves it unchanged.
            var msIntoFrame = (uint)((float)timeSinceBufferSwap % _frameTimeTarget);
            UpdateTransmissionTimeAverage();
            
            var timeIntoFrameMillis = (float)msIntoFrame % _frameTimeTarget;
            const float gradientMultiplier = 0.05f;
            var targetWaitTime = _frameTimeTarget - timeIntoFrameMillis;
            var bufferTime = _frameTimeTarget * gradientMultiplier;
            
            var transmissionTimeAdjusted = _averageTransmissionTimes + bufferTime;
                        
            if (!frameCount.Equals(_lastFrameCount))
            {
                _lastFrameCount = frameCount;
            }
            
            // Adds half of what the frame has left after the average transmission and a 5% margin:
            // with an average of 29, (33.33 - 30.67) / 2 = 1.33, so 17.33 + 1.33 returns 18. An
            // average well above the frame time makes the result negative.
            var waitTimeScaled =  ((_frameTimeTarget - transmissionTimeAdjusted)/2f);
            var waitTimeTotal = targetWaitTime + waitTimeScaled;
            
            var waitTimeTotalLong = (long)waitTimeTotal;
            
            return waitTimeTotalLong;
        }
        
        public void SetTransmissionTimeTotal()
        {
            _transmissionTimeLast = _stopwatchTotal.ElapsedMilliseconds;
        }
        
        /// <summary>
        /// index must be below the packet count set in SetFrameTimeTargetAndBufferSize.
        /// </summary>
        public void SetTransmissionTimeForPacket(long time, int index)
        {
            _transmissionTimesForEachPacket[index] = time;
        }
        
        public void SetTotalTimeAfterPacketTransmission(long time, int index)
        {
            _totalTimesAtEachPacketAfterTransmission[index] = time;
        }
        
        public void SetTransmissionTimeStart(DateTime time)
        {
            _timeLastDisplayTransmissionStart = time;
        }
        
        public void SetTransmissionTimeEnd(DateTime time)
        {
            _timeLastDisplayTransmissionEnd = time;
            // Measures from the last recorded start, so SetTransmissionTimeStart must come first
            // for this to cover one transmission.
            _timeSpanLastDisplayTransmissionEnd = _timeLastDisplayTransmissionEnd - _timeLastDisplayTransmissionStart;
        }
        
        private int GetWaitTimeUntilNextPacket(int index)
        {
            // With a safe time of 29, 5 ms into the sequence and index 2 of 4 packets, this gives
            // 24 / 2 - 1 = 11 ms; index must stay below the packet count.
            var packetsLeft = _packetsPerTransmission - index;

            var remainingTime = _safeTotalTransmissionTime - _stopwatchSequence.ElapsedMilliseconds;

            if (remainingTime == 0)
                return 0;

            var result = (int)(remainingTime / packetsLeft) - 1;

            return (int)Math.Clamp(result, 0, _safeTotalTransmissionTime);
        }
        
        public void CalculateAndLogTotalTransmissionTimes(string prefix = "")
        {
            // Turns cumulative times after each packet into per-packet times, so [5, 12, 20]
            // becomes [5, 7, 8]; at least one packet is needed.
            _totalTimesForEachPacket[0] = _totalTimesAtEachPacketAfterTransmission[0];
            for(var index = 1; index < _packetsPerTransmission; index++)
            {
                _totalTimesForEachPacket[index] = _totalTimesAtEachPacketAfterTransmission[index] - _totalTimesAtEachPacketAfterTransmission[index-1];
            }
            
            _totalElapsedTransmissionTime = _stopwatchSequence.ElapsedMilliseconds;
            
            _totalWaitTime = _waitTimes.Sum();
            ErrorInformer.AddMessage($"{prefix} | Wait Time Before Transmit: {_timeToFrameTimeTarget} Total Wait Time: {_totalWaitTime} | Total Time: {_transmissionTimeLast}");
        }
    }
}
