// Stands in for the IDS peak auto feature library (peak.afl): a host-side brightness controller whose
// limits and targets are kept and written to the camera's brightness-auto nodes.
using peak.core.nodes;

namespace peak.afl
{
    public enum peak_afl_controllerType
    {
        peak_afl_controllerType_Brightness,
        peak_afl_controllerType_Gain,
        peak_afl_controllerType_WhiteBalance
    }

    public enum peak_afl_controller_brightness_algorithm
    {
        peak_afl_controller_brightness_algorithm_Default
    }

    public struct peak_afl_double_limit
    {
        public double min;
        public double max;
    }

    public static class Library
    {
        public static void Init()
        {
        }
    }

    public class Manager
    {
        private readonly NodeMap nodeMap;

        public Manager(NodeMap nodeMap)
        {
            this.nodeMap = nodeMap;
        }

        /// <summary>
        /// The gain object is ignored in this stub, while the real manager takes it into use for
        /// its controllers.
        /// </summary>
        public void SetGainIPL(peak.ipl.Gain gain)
        {
        }

        public bool IsControllerSupported(peak_afl_controllerType type)
        {
            return type == peak_afl_controllerType.peak_afl_controllerType_Gain;
        }

        public Controller CreateController(peak_afl_controllerType type)
        {
            return new Controller(nodeMap);
        }
    }

    public class Controller
    {
        private readonly NodeMap nodeMap;
        private peak_afl_double_limit gainLimit;

        internal Controller(NodeMap nodeMap)
        {
            this.nodeMap = nodeMap;
            var gain = nodeMap.FindNode<FloatNode>("Gain");
            gainLimit = new peak_afl_double_limit { min = gain.Minimum(), max = gain.Maximum() };
        }

        internal uint SkipFrames { get; private set; }

        public bool IsAlgorithmSupported()
        {
            return true;
        }

        /// <summary>
        /// The algorithm choice is discarded, and every Is...Supported check in this class returns
        /// a fixed true, whereas the real library reports what the controller and camera support.
        /// </summary>
        public void SetBrightnessAlgorithm(peak_afl_controller_brightness_algorithm algorithm)
        {
        }

        public bool IsGainLimitSupported()
        {
            return true;
        }

        public peak_afl_double_limit GetGainAnalogLimit()
        {
            return gainLimit;
        }

        public void SetGainAnalogLimit(peak_afl_double_limit limit)
        {
            gainLimit = limit;
        }

        public bool IsSkipFramesSupported()
        {
            return true;
        }

        public void SetSkipFrames(uint frames)
        {
            SkipFrames = frames;
        }

        public bool IsAutoPercentileSupported()
        {
            return true;
        }

        public void SetAutoPercentile(double percentile)
        {
            nodeMap.FindNode<FloatNode>("BrightnessAutoPercentile").SetValue(percentile);
        }

        public bool IsAutoTargetSupported()
        {
            return true;
        }

        public void SetAutoTarget(uint target)
        {
            nodeMap.FindNode<IntegerNode>("BrightnessAutoTarget").SetValue(target);
        }

        public bool IsAutoToleranceSupported()
        {
            return true;
        }

        public void SetAutoTolerance(uint tolerance)
        {
            nodeMap.FindNode<IntegerNode>("BrightnessAutoTargetTolerance").SetValue(tolerance);
        }
    }
}
