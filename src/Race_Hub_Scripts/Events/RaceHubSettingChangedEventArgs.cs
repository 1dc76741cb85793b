/*
 * Event payload naming a changed setting by its enum key and carrying its new value boxed as an
 * object.
 */
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using System;

namespace Race_Hub_Scripts.Events
{
    public class RaceHubSettingChangedEventArgs
    {
        public Enum Setting;
        public object Value;
    }
}
