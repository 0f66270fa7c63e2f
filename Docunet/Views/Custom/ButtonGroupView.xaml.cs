/*
 * Manages the Current, Group and All FlexButtons as a radio group in which at most one is toggled,
 * and keeps its position, 0, 1 or 2, in the two-way SelectedIndex. User toggles go through
 * ButtonToggled, which updates SelectedIndex and then runs ExecuteCommand. FilterGroup sets the
 * selection from code without running the command. EnableCurrentAndGroup recolours the first two
 * buttons and blocks or allows their input.
 */
using Flex.Controls;
using Prism.Commands;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Reflection;

namespace Docunet.Views.Custom {
	public partial class ButtonGroupView : ContentView {
		/// <summary>
		/// TwoWay so a bound value follows user selections: 0 means Current, 1 Group and 2 All.
		/// </summary>
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create ("SelectedIndex", typeof (int), typeof (ButtonGroupView), 0, BindingMode.TwoWay, null, null, null, null);
		public static readonly BindableProperty ExecuteCommandProperty = BindableProperty.Create ("ExecuteCommand", typeof (DelegateCommand), typeof (FlexButton), null, BindingMode.OneWay, null, null, null, null);

		public int SelectedIndex {
			get { return (int) GetValue (SelectedIndexProperty); }
			set { SetValue (SelectedIndexProperty, value); }
		}
		public DelegateCommand ExecuteCommand {
			get { return (DelegateCommand) GetValue (ExecuteCommandProperty); }
			set { SetValue (ExecuteCommandProperty, value); }
		}

		public ButtonGroupView () {
			InitializeComponent ();
		}
		/// <summary>
		/// When enabled, Current and Group take the activeHighlight resource colour and accept
		/// input; when disabled, they take the separator colour and become InputTransparent. All is
		/// never changed here.
		/// </summary>
		public void EnableCurrentAndGroup (bool enabled) {
			if (enabled) {
				this.Current.ForegroundColor = (Color) App.Current.Resources["activeHighlight"];
				this.Current.HighlightBackgroundColor = (Color) App.Current.Resources["activeHighlight"];
				this.Current.BorderColor = (Color) App.Current.Resources["activeHighlight"];
				this.Current.HighlightBorderColor = (Color) App.Current.Resources["activeHighlight"];
				this.Current.InputTransparent = false;
				this.Group.ForegroundColor = (Color) App.Current.Resources["activeHighlight"];
				this.Group.HighlightBackgroundColor = (Color) App.Current.Resources["activeHighlight"];
				this.Group.BorderColor = (Color) App.Current.Resources["activeHighlight"];
				this.Group.HighlightBorderColor = (Color) App.Current.Resources["activeHighlight"];
				this.Group.InputTransparent = false;
				
			} else {
				this.Current.ForegroundColor = (Color) App.Current.Resources["separator"];
				this.Current.HighlightBackgroundColor = (Color) App.Current.Resources["separator"];
				this.Current.BorderColor = (Color) App.Current.Resources["separator"];
				this.Current.HighlightBorderColor = (Color) App.Current.Resources["separator"];
				this.Current.InputTransparent = true;
				this.Group.ForegroundColor = (Color) App.Current.Resources["separator"];
				this.Group.HighlightBackgroundColor = (Color) App.Current.Resources["separator"];
				this.Group.BorderColor = (Color) App.Current.Resources["separator"];
				this.Group.HighlightBorderColor = (Color) App.Current.Resources["separator"];
				this.Group.InputTransparent = true;
			}
			// The non-public Highlight method is found by reflection and called on each button
			// with its present IsToggled value, after the colours above are set; the calls are
			// queued on the main thread.
			Device.BeginInvokeOnMainThread (() => {
				object[] parameters = new object[] { Current.IsToggled };
				MethodInfo Method = Current.GetType ().GetMethod ("Highlight", BindingFlags.Instance | BindingFlags.NonPublic);
				Method.Invoke (Current, parameters);
				parameters = new object[] { Group.IsToggled };
				Method = Group.GetType ().GetMethod ("Highlight", BindingFlags.Instance | BindingFlags.NonPublic);
				Method.Invoke (Group, parameters);
			});
		}
		/// <summary>
		/// All three buttons are cleared first so only the chosen one ends toggled; an index
		/// outside 0 to 2 is still stored in SelectedIndex but leaves every button untoggled.
		/// </summary>
		public void FilterGroup (int index) {
			SelectedIndex = index;
			Current.IsToggled = false;
			Group.IsToggled = false;
			All.IsToggled = false;

			switch (index) {
			case 0:
				Current.IsToggled = true;
				break;
			case 1:
				Group.IsToggled = true;
				break;
			case 2:
				All.IsToggled = true;
				break;
			default:
				break;
			}
		}
		/// <summary>
		/// Handles the buttons' Toggled events; the sender is cast to FlexButton, so it must be
		/// one.
		/// </summary>
		void ButtonToggled (object sender, ToggledEventArgs e) {
			var button = (FlexButton) sender;
			
			// Clearing all three and then toggling the sender leaves the sender as the only
			// toggled button.
			Current.IsToggled = false;
			Group.IsToggled = false;
			All.IsToggled = false;
			button.IsToggled = true;

			// When the sender is one of the three buttons, exactly one of these checks matches and
			// maps it to its index.
			if (Current.IsToggled) {
				SelectedIndex = 0;
			}
			if (Group.IsToggled) {
				SelectedIndex = 1;
			}
			if(All.IsToggled) {
				SelectedIndex = 2;
			}

			// Runs after SelectedIndex is set, so the new selection is already stored when the
			// command runs; a null command is skipped.
			ExecuteCommand?.Execute ();
		}
	}
}
