/*
 * Configures the MvvmCross framework for the Android app and supplies the platform's
 * contact-invite behaviour. Setup builds the shared App, trace and view presenter, then registers
 * Android service implementations in the IoC container during InitializeLastChance. It resolves
 * two of them at the end to start their platform initialisation. It also maps custom binding names
 * to target-binding classes and names the holder type whose converters are registered.
 * DroidContactInviteService builds a choice dialog from a contact's emails and phones and passes
 * the picked option to the base class's invite methods.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Widget;
using Chat.Core;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Chat.Core.Services;
using Chat.Droid.Converters;
using Chat.Droid.Presenters;
using Chat.Droid.Services;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Plugins.DownloadCache;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Cirrious.MvvmCross.ViewModels;
using Chat.Core.Interfaces;
using Android.Views;
using Android.Content;

namespace Chat.Droid
{
	public class Setup : MvxAndroidSetup
	{
		/// <summary>
		/// The crash-reporting helper runs before the base constructor's setup work is used, and it
		/// decides from the context whether to set itself up.
		/// </summary>
		public Setup(Context applicationContext) : base(applicationContext)
		{
			HockeyappHelper.SetupHockeyIntegrationIfNeeded(applicationContext);
		}

		protected override IMvxApplication CreateApp()
		{
			return new App();
		}

		protected override IMvxTrace CreateDebugTrace()
		{
			return new BaseDebugTrace();
		}

		/// <summary>
		/// The stock MvvmCross presenter is wrapped by AndroidPresenter, which handles each
		/// navigation request before the inner presenter.
		/// </summary>
		protected override IMvxAndroidViewPresenter CreateViewPresenter()
		{
			var presenter = new AndroidPresenter(new MvxAndroidViewPresenterEx());

			return presenter;
		}
    
		/// <summary>
		/// The base runs first so that framework services exist before the app's registrations. A
		/// RegisterSingleton factory builds its object on the first Resolve, while RegisterType
		/// yields a new instance on every Resolve.
		/// </summary>
		protected override void InitializeLastChance()
		{
			base.InitializeLastChance();

            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[SETUP]", "InitializeLastChance()");
		    Mvx.RegisterType<IAirWatchService, AndroidAirWatchService >();
            
			// IocConstruct builds the provider through constructor injection, so its dependencies
			// must be registered by the time it is first resolved.
			Mvx.RegisterSingleton<IPasscodeProvider>(() => Mvx.IocConstruct<MobilePasscodeProvider>());

			Mvx.RegisterSingleton<IWebSocketService>(() => new WebSocketService());
			Mvx.RegisterSingleton<IDeviceService>(() => new DroidDeviceService());
			Mvx.RegisterSingleton<IDialogService>(() => new DroidDialogService());
			Mvx.RegisterSingleton<IComposeEmailService>(() => new DroidComposeEmailService());
			Mvx.RegisterSingleton<IComposeSmsService>(() => new DroidComposeSmsService());
			Mvx.RegisterSingleton<ISoundService>(() => DroidSoundService.Instance);

            Mvx.RegisterSingleton<ICallStreamingService>(()=> DroidOpentokStreamingService.Instance);
			Mvx.RegisterSingleton<ICallStreamingAgService>(()=> new DroidAgoraStreamingService());
            
            Mvx.RegisterSingleton<IMvxLocalFileImageLoader<Bitmap>>(() => new MvxAndroidLocalFileImageLoaderCustom());

            // This registration is handed to the UI thread so that the call-center instance is
            // created there. It may run after this method returns, so code should not rely on
            // INativeCallCenterService being resolvable the moment setup finishes.
            Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                Mvx.RegisterSingleton<INativeCallCenterService>(DroidNativeCallCenterService.Instance);
            });
            Mvx.RegisterSingleton<IProximitySensorService>(() => DroidProximitySensorService.Instance);
			// The same improved picker class serves both the stock chooser interface and the
			// extended one. Each resolve returns a fresh task.
			Mvx.RegisterType<IMvxPictureChooserTask, MvxImagePickerTaskImproved>();
			Mvx.RegisterType<IMvxPictureChooserTaskImproved, MvxImagePickerTaskImproved>();
			Mvx.RegisterType<IHttpMessageHandlerHelper, DroidHttpMessageHandlerHelper>();
			Mvx.RegisterType<IVersioningService, DroidVersioningService>();
		    Mvx.RegisterType<BaseContactInviteService, DroidContactInviteService>();

            // These resolves must come after the registrations above, or they would fail. They
            // create the two singletons now instead of on first use.
            Mvx.Resolve<IDeviceService>().InitializePlatform();
			Mvx.Resolve<ICallStreamingAgService>().InitializePlatform(Settings.AgoraAppId);
        }

		/// <summary>
		/// The base call keeps the default bindings. Each factory below then lets a layout bind the
		/// quoted property name on that view type through the given binding class.
		/// </summary>
		protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
		{
			base.FillTargetFactories(registry);

			registry.RegisterFactory(
				new MvxCustomBindingFactory<Spinner>("SelectedItem", (spinner) => new SpinnerSelectedItemBinding(spinner)));
		    
			registry.RegisterFactory(
				new MvxCustomBindingFactory<View>("BackgroundColor", (textView) => new MvxViewBackgroundColorBinding(textView)));
			registry.RegisterFactory(
				new MvxCustomBindingFactory<TextView>("TextColor", (textView) => new MvxTextViewTextColorBinding(textView)));
			registry.RegisterFactory(
				new MvxCustomBindingFactory<TextView>("Typeface", (textView) => new MvxTextViewTypefaceBinding(textView)));
			registry.RegisterFactory(
				new MvxCustomBindingFactory<ProgressBar>("Progress", (progressBar) => new MvxProgressBarDoubleProgressBinding(progressBar)));
			// This uses the extension shortcut and has the same effect as the RegisterFactory
			// calls around it.
			registry.RegisterCustomBindingFactory<EditText>("FocusText", (textView) => new MvxEditTextFocusChangeTextSpecialTargetBinding(textView));
		    registry.RegisterFactory(
		        new MvxCustomBindingFactory<MvxRadioGroup>("SelectedPollingOption",
		            (radioGroup) => new SelectedPollingOptionBinding(radioGroup)));
		    registry.RegisterFactory(
		        new MvxCustomBindingFactory<MvxRadioGroup>("Enabled",
		            (radioGroup) => new MvxRadioGroupEnabledBinding(radioGroup)));
		    registry.RegisterFactory(
				new MvxCustomBindingFactory<SearchView>("Query", (searchView) => new SearchViewQueryBinding(searchView)));
            //Hack to avoid closed image containers on search
            registry.RegisterFactory(
                new MvxCustomBindingFactory<View>("Alpha", (view) => new ViewAlphaTargetBinding(view)));
            
			registry.RegisterFactory(
				new MvxCustomBindingFactory<MvxImageView>("Width", (imageView) => new MvxImageViewWidthBinding(imageView)));
		}

		/// <summary>
		/// MvvmCross scans each listed type for value converters. ConvertersHolder is the only
		/// source here.
		/// </summary>
		protected override List<Type> ValueConverterHolders
		{
			get
			{
				var holders = new List<Type>();
				// register converters
				holders.Add(typeof(ConvertersHolder));
				return holders;
			}
		}
	}

	public class DroidContactInviteService : BaseContactInviteService
	{
	    /// <summary>
	    /// Nulls and contacts who are already registered users are ignored without any message.
	    /// </summary>
	    public override void Invite(Contact contact)
	    {
            if (contact == null || contact.IsRegisteredUser)
                return;

            Mvx.Trace("Touch to invite {0} was called by button click", contact.Name);

	        var containsEmail = contact.Emails != null && contact.Emails.Count > 0;
	        var containsPhone = contact.Phones != null && contact.Phones.Count > 0;

	        // If the contact has neither address, only an informational dialog is shown and no
	        // choice list is built.
	        if (!containsEmail && !containsPhone)
            {
                Mvx.Resolve<IDialogService>().Show(
                    $"{contact.Name} has no email or phone associated.",
                    "Information");

                return;
            }

	        // Each option gets its button index as it is added, and lastButtonIndex ends up equal
	        // to the number of options. That makes it the index of Cancel. For example, with an
	        // email, the mail app installed and a phone, the indexes are mail app 0, email 1, text
	        // 2 and Cancel 3.
	        int lastButtonIndex = 0;

	        int? emailButtonIndex = null;
	        int? outlookButtonIndex = null;
	        int? smsButtonIndex = null;

	        var buttons = new List<string>();

	        if (containsEmail)
	        {
	            if (Mvx.Resolve<IComposeEmailService>().IsOutlookInstalled)
	            {
	                buttons.Add("Send an Invite by Outlook app");
	                outlookButtonIndex = lastButtonIndex++;
	            }

                buttons.Add("Send an Invite by Email");
	            emailButtonIndex = lastButtonIndex++;
	        }

	        if (containsPhone)
	        {
	            buttons.Add("Send an Invite by Text");
	            smsButtonIndex = lastButtonIndex++;
            }

	        buttons.Add("Cancel");

            // The dialog needs the current activity context rather than the application context
            // passed to Setup.
            var builder = new Android.App.AlertDialog.Builder(ActivityContext.Current);
	        builder.SetTitle($"Invite {contact.Name} to HipaaBridge:");
	        // The click handler captures lastButtonIndex after all increments, so it matches the
	        // final Cancel position.
	        builder.SetItems(buttons.ToArray(), (s, args) =>
	        {
	            if (args.Which == lastButtonIndex)
	            {
	                // Cancel
	                return;
	            }
	            // Indexes that were never assigned become -1, which a tapped item index never
	            // equals, so options that are absent cannot match.
	            if (args.Which == (emailButtonIndex ?? -1))
	            {
	                OnInviteContactByEmail(contact.Name, contact.Emails);
	                return;
	            }
	            if (args.Which == (outlookButtonIndex ?? -1))
	            {
	                // The true flag chooses the mail-app variant of the base email invite.
	                OnInviteContactByEmail(contact.Name, contact.Emails, true);
	                return;
                }
                if (smsButtonIndex != null && args.Which == smsButtonIndex.Value)
	            {
	                OnInviteContactByText(contact.Name, contact.Phones);
	            }
	        });

	        var dialog = builder.Create();
	        dialog.Show();
		}
	}
}
