/*
 * Binding target "Width": sets an MvxImageView's layout width from a bound number of dp, converted
 * to pixels, one-way from view model to view.
 */
using System;
using Android.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace Chat.Droid
{
	/// <summary>
	/// "Width": the image's width in dp (an attachment's preview keeps its own width).
	/// </summary>
	public class MvxImageViewWidthBinding : MvxAndroidTargetBinding
	{
		public MvxImageViewWidthBinding(MvxImageView target)
			: base(target)
		{
		}

		protected override void SetValueImpl(object target, object value)
		{
			var imageView = (MvxImageView)target;
			// A view that has no layout parameters yet gets wrap_content in both directions, so
			// only the width is set here.
			var layoutParams = imageView.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			// A bound value of 120 sets a width of TranslateDipToPx(120) pixels.
			layoutParams.Width = HelperFunctions.TranslateDipToPx(Convert.ToInt32(value));
			// Assigning the parameters again makes the view lay itself out with the new width.
			imageView.LayoutParameters = layoutParams;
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
