using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase
{
    /// <summary>
    /// One force feedback profile of a wheelbase. Changing a setting marks it Dirty until it is
    /// saved or reset.
    /// </summary>
    [Serializable]
    public class WheelbaseProfile
    {
        /// <summary>
        /// Sliders of the simple mode, each standing for several profile settings.
        /// </summary>
        public enum SimpleUISetting
        {
            Smoothing
        }

        public string Name = string.Empty;
        public bool IsSimple;
        public bool Dirty;
        public bool hasNewGuid;

        public Dictionary<WheelbaseProfileSettings, int> Settings { get; } = new Dictionary<WheelbaseProfileSettings, int>();
        private readonly Dictionary<SimpleUISetting, int> _simpleUISettings = new Dictionary<SimpleUISetting, int>();

        public WheelbaseProfile()
        {
            foreach (WheelbaseProfileSettings setting in Enum.GetValues(typeof(WheelbaseProfileSettings)))
            {
                Settings[setting] = 0;
            }
            foreach (SimpleUISetting setting in Enum.GetValues(typeof(SimpleUISetting)))
            {
                _simpleUISettings[setting] = 0;
            }
        }

        public void SetSetting(WheelbaseProfileSettings setting, int value)
        {
            if (Settings.TryGetValue(setting, out int current) && current == value) return;
            Settings[setting] = value;
            Dirty = true;
        }

        public int GetSimpleUISetting(SimpleUISetting setting)
        {
            return _simpleUISettings[setting];
        }

        public void SetSimpleUISetting(SimpleUISetting setting, int value)
        {
            if (_simpleUISettings[setting] == value) return;
            _simpleUISettings[setting] = value;
            Dirty = true;
        }

        /// <summary>
        /// True when every setting and simple-mode value matches; the name and flags are not
        /// compared.
        /// </summary>
        public bool SettingsAreEqual(WheelbaseProfile other)
        {
            return other != null
                   && Settings.All(pair => other.Settings.TryGetValue(pair.Key, out int value) && value == pair.Value)
                   && _simpleUISettings.All(pair => other._simpleUISettings[pair.Key] == pair.Value);
        }
    }
}
