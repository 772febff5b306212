/*
 * Custom MvvmCross one-way binding that writes a bound value to an Android view's Alpha; SetValue
 * is overridden directly, so SetValueImpl is left empty.
 */
using System;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;
using Chat.Core;


namespace Chat.Droid
{
    public class ViewAlphaTargetBinding : MvxAndroidTargetBinding
    {
        View _view;

        public ViewAlphaTargetBinding(View target)
			: base(target)
        {
            _view = target;
        }

        protected override void SetValueImpl(object target, object value)
        {

        }

        public override void SetValue(object value)
        {
            // Convert.ToSingle accepts ints, doubles or numeric strings and turns null into 0,
            // which makes the view fully transparent.
            var floatVal = Convert.ToSingle(value);
            _view.Alpha = floatVal;
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        public override Type TargetType
        {
            get { return typeof(int); }
        }
    }
}
