/*
 * Single shared proximity sensor watcher that reports near and far changes as
 * ProximityStateChangedMessage. Nothing is watched until SetSensorContext supplies an activity
 * whose sensor manager has a proximity sensor. After that, ProximityMonitorEnabled registers or
 * unregisters this object as the sensor listener, and SetSensorContext reapplies the flag.
 * Readings below the sensor's maximum range count as near. A message goes out only when the near
 * state flips.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Cirrious.CrossCore;
using Chat.Core;
using Java.Lang;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Chat.Droid
{
    public class DroidProximitySensorService : Java.Lang.Object, IProximitySensorService, ISensorEventListener
    {
        private static readonly DroidProximitySensorService _instance = new DroidProximitySensorService();

        private SensorManager _sensorManager;
        private Sensor _proximitySensor;

        /// <summary>
        /// This flag records whether monitoring is wanted. It can be true while nothing is
        /// registered, for example before SetSensorContext runs or after it was called with null.
        /// </summary>
        private bool _proximityMonitorEnabled;
        private bool _proximityState;

        public static DroidProximitySensorService Instance
        {
            get
            {
                return _instance;
            }
        }

        private DroidProximitySensorService()
        {

        }

        /// <summary>
        /// Taken from the sensor's MaximumRange; it stays 0 until a sensor is found.
        /// </summary>
        private float MaxRange
        {
            get; 
            set;
        }

        private float PrevValue
        {
            get;
        set;
        }

        public bool ProximityMonitorEnabled
        {
            get
            {
                return _proximityMonitorEnabled;
            }
            set
            {
                if (_proximityMonitorEnabled == value)
                {
                    return;
                }

                // Registering needs the sensor found by SetSensorContext; without it, enabling
                // only stores the flag.
                _proximityMonitorEnabled = value;
                OnProximityMonitorStateChanged();
            }
        }

        public bool ProximityState
        {
            get
            {
                return _proximityState;
            }
            set
            {
                if (_proximityState == value)
                {
                    return;
                }

                _proximityState = value;
                // Published only on a real change, so repeated near readings send a single
                // message.
                Cirrious.CrossCore.Mvx.Resolve<IMvxMessenger>().Publish(new ProximityStateChangedMessage(this, _proximityState));
            }
        }

        public void SetSensorContext(Activity context)
        {
            // The old manager's listener is removed before the fields are replaced. Otherwise it
            // would keep delivering readings with no reference left to unregister it.
            if (ProximityMonitorEnabled)
            {
                UnregisterProximityMonitor();
            }

            _sensorManager = null;
            _proximitySensor = null;

            if (context == null)
            {
                return;
            }

            _sensorManager = (SensorManager)context.GetSystemService("sensor");
            _proximitySensor = _sensorManager.GetDefaultSensor(SensorType.Proximity);

            if (_proximitySensor == null)
            {
                Mvx.TaggedTrace("[PSS]", "Unable to use proximity sensor: not found");
                // Without a sensor the state is forced to far, which publishes a message only if
                // it was near.
                this.ProximityState = false;
                return;
            }

            this.MaxRange = _proximitySensor.MaximumRange;
            // -1 marks that no reading has been received yet.
            this.PrevValue = -1.0f;

            // Re-registers with the new sensor if monitoring was enabled before this call.
            OnProximityMonitorStateChanged();
        }

        private void OnProximityMonitorStateChanged()
        {
            if (ProximityMonitorEnabled)
            {
                RegisterProximityMonitor();
            }
            else
            {
                UnregisterProximityMonitor();
            }
        }

        private void RegisterProximityMonitor()
        {
            if (_sensorManager == null || _proximitySensor == null)
            {
                return;
            }

            _sensorManager.RegisterListener(this, _proximitySensor, SensorDelay.Normal);
        }

        private void UnregisterProximityMonitor()
        {

            if (_sensorManager == null)
            {
                return;
            }

            _sensorManager.UnregisterListener(this);
        }

        #region ISensorEventListener members

        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {
        }

        /// <summary>
        /// Nearness here means a reading lower than MaximumRange; the previous reading is only
        /// logged.
        /// </summary>
        public void OnSensorChanged(SensorEvent e)
        {
            if (e.Values == null)
            {
                return;
            }

            // Only the first value is used, and an empty array yields 0, which counts as near for
            // any positive range. Example: with MaxRange 5, a reading of 0 is near and a reading
            // of 5 is far.
            var newValue = e.Values.FirstOrDefault();
            var isNear = newValue < MaxRange;

            this.ProximityState = isNear;

            Mvx.TaggedTrace("[PSS]", "New Proximity value detected: {0}. previous value = {1}, MaxRange = {2}, IsNear = {3}", newValue, PrevValue, MaxRange, isNear);

            PrevValue = newValue;
        }
        #endregion
    }
}
