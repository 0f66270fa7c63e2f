/*
 * Builds one child view per item of a bound enumerable from a data template, and stacks the views
 * vertically or horizontally with fixed spacing. Setting ItemSource or GroupingEnabled rebuilds
 * Children, while Spacing, Orientation and ItemTemplate only invalidate layout. OnMeasure and
 * LayoutChildren share a per-view size cache that GetSizeData fills, and each invalidation empties
 * it so sizes are measured again. With grouping on, an item that is itself enumerable is followed
 * by views for its inner items in one flat list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Xamarin.Forms;

namespace Dordetro.Core.Layouts
{
	public class TemplateStackLayout : Layout<View>
	{
		public static readonly BindableProperty SpacingProperty =
			BindableProperty.Create("Spacing", typeof(double), typeof(TemplateStackLayout), 5.0, BindingMode.OneWay, null, (bindable, oldvalue, newvalue) => ((TemplateStackLayout)bindable).HandleInvalidation());

		public static readonly BindableProperty OrientationProperty =
			BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(TemplateStackLayout), StackOrientation.Vertical, BindingMode.OneWay, null, (bindable, oldValue, newValue) => ((TemplateStackLayout)bindable).HandleInvalidation());

		public static readonly BindableProperty ItemSourceProperty =
			BindableProperty.Create("ItemSource", typeof(IEnumerable), typeof(TemplateStackLayout), default(IEnumerable), BindingMode.OneWay, null, (bindable, oldValue, newValue) => ((TemplateStackLayout)bindable).RedrawChildElements());

		public static readonly BindableProperty GroupingEnabledProperty =
			BindableProperty.Create("GroupingEnabled", typeof(bool), typeof(TemplateStackLayout), false, BindingMode.OneWay, null, (bindable, oldValue, newValue) => ((TemplateStackLayout)bindable).RedrawChildElements());

		/// <summary>
		/// Child sizes keyed by view. They are reused by both layout passes until an invalidation
		/// clears them.
		/// </summary>
		Dictionary<View, Size> viewCache;
		/// <summary>
		/// A plain field, not a bindable property, so assigning it invalidates layout but does not
		/// recreate existing children.
		/// </summary>
		DataTemplate _dataTemplate;

		void HandleInvalidation()
		{
			InvalidateLayout();
		}

		public double Spacing
		{
			get { return (double)GetValue(SpacingProperty); }
			set { SetValue(SpacingProperty, value); }
		}

		public StackOrientation Orientation
		{
			get { return (StackOrientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		public IEnumerable ItemSource
		{
			get { return (IEnumerable)GetValue(ItemSourceProperty); }
			set { SetValue(ItemSourceProperty, value); }
		}

		public DataTemplate ItemTemplate
		{
			get { return _dataTemplate; }
			set
			{
				_dataTemplate = value;
				InvalidateLayout();
			}
		}

		public bool GroupingEnabled
		{
			get { return (bool)GetValue(GroupingEnabledProperty); }
			set { SetValue(GroupingEnabledProperty, value); }
		}

		public TemplateStackLayout()
		{
			viewCache = new Dictionary<View, Size>();
			VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;
			// ItemSource is still null at this point, so this call returns without adding
			// children.
			RedrawChildElements();
		}

		/// <summary>
		/// Adds up child sizes along the stack axis and takes the largest size across it. For
		/// example, vertical children 20 and 30 high with Spacing 5 give a height of 55. The
		/// last-element test also counts hidden children, so when the last child is hidden, spacing
		/// still follows the last visible one.
		/// </summary>
		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			Size size = new Size();
			int cont = 0;
			bool isLastElement = false;

			foreach (var child in Children)
			{
				cont++;
				isLastElement = cont == Children.Count;

				if (!child.IsVisible)
					continue;

				Size request;
				if (viewCache.ContainsKey(child))
				{
					request = viewCache[child];
				}
				else
				{
					// On a cache miss the child is measured and cached, clipped to the whole
					// layout's constraints.
					request = GetSizeData(child, widthConstraint, heightConstraint);
				}

				if (Orientation == StackOrientation.Horizontal)
				{
					size.Width += request.Width;
					size.Height = Math.Max(size.Height, request.Height);

					if (!isLastElement)
						size.Width += Spacing;
				}
				else
				{
					size.Height += request.Height;
					size.Width = Math.Max(size.Width, request.Width);

					if (!isLastElement)
						size.Height += Spacing;
				}
			}

			return new SizeRequest(size);
		}

		/// <summary>
		/// Places visible children one after another from (x, y), advancing by each child's size
		/// plus Spacing.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			double xChild = x;
			double yChild = y;

			foreach (var child in Children)
			{
				if (!child.IsVisible)
					continue;

				Size request;
				if (viewCache.ContainsKey(child))
				{
					request = viewCache[child];
				}
				else
				{
					request = GetSizeData(child, width, height);
				}

				LayoutChildIntoBoundingRegion(child, new Rectangle(xChild, yChild, request.Width, request.Height));

				if (Orientation == StackOrientation.Horizontal)
				{
					// When the height is finite, a child whose VerticalOptions expands fills the
					// full height; otherwise it keeps its measured height.
					double visualHeight = double.IsInfinity(height) || !child.VerticalOptions.Expands ? request.Height : height;
					LayoutChildIntoBoundingRegion(child, new Rectangle(xChild, yChild, request.Width, visualHeight));

					xChild += Spacing + request.Width;
				}
				else
				{
					// The same rule across the vertical stack: an expanding child takes the full
					// finite width.
					double visualWidth = double.IsInfinity(width) || !child.HorizontalOptions.Expands ? request.Width : width;
					LayoutChildIntoBoundingRegion(child, new Rectangle(xChild, yChild, visualWidth, request.Height));
					yChild += Spacing + request.Height;
				}
			}
		}

		private View GetViewFromDataTemplate(object bindingContext)
		{
			View view = null;

			// A selector picks a template for each item. The content created must be a View or the
			// cast throws.
			if (ItemTemplate is DataTemplateSelector)
				view = (View)((DataTemplateSelector)ItemTemplate).SelectTemplate(bindingContext, this).CreateContent();
			else
				view = (View)ItemTemplate.CreateContent();

			view.BindingContext = bindingContext;
			return view;
		}

		/// <summary>
		/// Fallback used by RedrawChildElements when no ItemTemplate is set: a centred placeholder
		/// label.
		/// </summary>
		private void CreateDefaultItemTemplate()
		{
			ItemTemplate = new DataTemplate(() =>
				{
					var label = new Label
					{
						Text = "No Template Found",
						TextColor = Color.Black,
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					};
					label.BackgroundColor = Color.Pink;
					label.HorizontalTextAlignment = TextAlignment.Center;
					label.VerticalTextAlignment = TextAlignment.Center;
					label.HorizontalOptions = LayoutOptions.FillAndExpand;
					return label;
				});
		}

		/// <summary>
		/// Measures with unlimited space, then clamps each dimension to its finite constraint. For
		/// example, a request 300 wide with a constraint of 200 yields 200, while an infinite
		/// constraint keeps 300. Dictionary.Add throws for a view that is already cached, so
		/// callers check the cache first.
		/// </summary>
		private Size GetSizeData(View view, double widthConstraint, double heightConstraint)
		{
			var viewSize = view.Measure(double.PositiveInfinity, double.PositiveInfinity);
			double height = viewSize.Request.Height;

			if (!heightConstraint.Equals(double.PositiveInfinity) && heightConstraint < height)
			{
				height = heightConstraint;
			}

			double width = viewSize.Request.Width;

			if (!widthConstraint.Equals(double.PositiveInfinity) && widthConstraint < width)
			{
				width = widthConstraint;
			}

			Size result = new Size { Height = height, Width = width };
			viewCache.Add(view, result);
			return result;
		}

		void RedrawChildElements()
		{
			// A null source leaves the existing children in place.
			if (ItemSource == null)
				return;

			if (ItemTemplate == null)
				CreateDefaultItemTemplate();

			// Every rebuild discards all previous child views and creates new ones.
			Children.Clear();
			if (ItemSource != null)
			{
				foreach (var item in ItemSource)
				{
					AddChild(item);

					// A group item gets its own view, followed by one view per inner element. Only
					// one level of nesting is flattened.
					if (GroupingEnabled && item is IEnumerable list)
					{
						foreach (var child in list)
						{
							AddChild(child);
						}
					}
				}
			}
		}

		void AddChild(object item)
		{
			// Null items produce no view.
			if (item == null)
				return;

			var view = GetViewFromDataTemplate(item);
			view.BindingContext = item;
			Children.Add(view);
		}

		protected override void InvalidateLayout()
		{
			base.InvalidateLayout();
			// Clearing the cache here makes the next measure and layout pass measure every child
			// again.
			viewCache.Clear();
		}

		protected override void OnChildMeasureInvalidated()
		{
			base.OnChildMeasureInvalidated();
			// A child's size change makes every cached size untrustworthy, so the whole cache is
			// dropped.
			viewCache.Clear();
		}
	}
}
