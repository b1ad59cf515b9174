/*
 * Provides a text box that draws a unit label over its own surface without changing the typed
 * text. Each instance owns an adorner that does the drawing. The adorner attaches itself to the
 * adorner layer when the box loads and detaches when it unloads. Changing the unit text or its
 * alignment only invalidates the adorner, which then re-renders with the box's current font,
 * foreground and size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace rendalin.taltatro.commongui
{
    public class TextBoxWithUnit : TextBox
    {
        public TextBoxWithUnit()
            : base()
        {
            // Created in the constructor so both property-changed callbacks can rely on it being
            // non-null. The adorner hooks the box's load events itself.
            m_Adorner = new UnitTextBoxAdorner(this);
        }


        #region UnitText DP
        public string UnitText
        {
            get { return (string)GetValue(UnitTextProperty); }

            set { SetValue(UnitTextProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string, which draws nothing visible.
        /// </summary>
        public static readonly DependencyProperty UnitTextProperty =
            DependencyProperty.Register(
                    "UnitText", typeof(string), typeof(TextBoxWithUnit),
                    new PropertyMetadata(
                        string.Empty,
                        new PropertyChangedCallback(_OnUnitTextChanged)));

        static void _OnUnitTextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxWithUnit)sender)._OnUnitTextChanged(e);
        }

        /// <summary>
        /// Only the adorner needs to repaint, because the unit text takes no layout space in the
        /// text box.
        /// </summary>
        void _OnUnitTextChanged(DependencyPropertyChangedEventArgs e)
        {
            m_Adorner.InvalidateVisual();
        }

        #endregion

        #region UnitTextHorizontalAlignment DP

        public HorizontalAlignment UnitTextHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(UnitTextHorizontalAlignmentProperty); }

            set { SetValue(UnitTextHorizontalAlignmentProperty, value); }
        }

        /// <summary>
        /// Right is the default, so the label sits at the right edge unless set otherwise.
        /// </summary>
        public static readonly DependencyProperty UnitTextHorizontalAlignmentProperty =
            DependencyProperty.Register(
                    "UnitTextHorizontalAlignment", typeof(HorizontalAlignment), typeof(TextBoxWithUnit),
                    new PropertyMetadata(
                        HorizontalAlignment.Right,
                        new PropertyChangedCallback(_OnUnitTextHorizontalAlignmentChanged)));

        static void _OnUnitTextHorizontalAlignmentChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxWithUnit)sender)._OnUnitTextHorizontalAlignmentChanged(e);
        }

        void _OnUnitTextHorizontalAlignmentChanged(DependencyPropertyChangedEventArgs e)
        {
            m_Adorner.InvalidateVisual();
        }

        #endregion

        private UnitTextBoxAdorner m_Adorner;


        /// <summary>
        /// Lives in the adorner layer above the text box, so the label overlays the text area
        /// instead of taking layout space.
        /// </summary>
        private class UnitTextBoxAdorner : Adorner
        {
            public UnitTextBoxAdorner(TextBoxWithUnit aTextBox)
                : base(aTextBox)
            {
                // Loaded and Unloaded can fire several times as the box enters and leaves the
                // visual tree. For that reason, attaching and detaching are repeated on each event
                // rather than done once.
                aTextBox.Loaded += delegate(object o, RoutedEventArgs e) { _Start(); };
                aTextBox.Unloaded += delegate(object o, RoutedEventArgs e) { _Stop(); };

                // Covers a box that is already loaded when the adorner is built, because Loaded
                // would not fire again for it.
                if (aTextBox.IsLoaded)
                    _Start();

                // Binding Visibility to the box's own Visibility hides the label whenever the box
                // is hidden or collapsed.
                SetBinding(VisibilityProperty, new System.Windows.Data.Binding() { Source = aTextBox, Path = new PropertyPath("Visibility") });
            }

            public void _Start()
            {
                // The layer is null when no ancestor provides an adorner layer; nothing is
                // attached in that case.
                AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(_AdornedTextBox);
                if (aLayer != null)
                {
                    Adorner[] aAdorners = aLayer.GetAdorners(_AdornedTextBox);
                    // The containment check stops a repeated Loaded event from adding the same
                    // adorner twice. Any exception from Add is swallowed, so loading the box does
                    // not throw here.
                    if (aAdorners == null || !aAdorners.Contains(this))
                    {
                        try
                        {
                            aLayer.Add(this);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            public void _Stop()
            {
                AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(_AdornedTextBox);
                if (aLayer != null)
                {
                    Adorner[] aAdorners = aLayer.GetAdorners(_AdornedTextBox);
                    // Only an adorner that is actually in the layer is removed, and any exception
                    // from Remove is swallowed.
                    if (aAdorners != null && aAdorners.Contains(this))
                    {
                        try
                        {
                            aLayer.Remove(this);
                        }
                        catch
                        {
                        }
                    }
                }

            }

            TextBoxWithUnit _AdornedTextBox
            {
                get { return AdornedElement as TextBoxWithUnit; }
            }

            protected override void OnRender(DrawingContext dc)
            {
                base.OnRender(dc);

                // Built from the box's own font settings so the label matches the typed text.
                Typeface aTypeface = new Typeface(
                        _AdornedTextBox.FontFamily,
                        _AdornedTextBox.FontStyle,
                        _AdornedTextBox.FontWeight,
                        _AdornedTextBox.FontStretch);
                FormattedText aFormattedText = new FormattedText(
                        _AdornedTextBox.UnitText,
                        System.Globalization.CultureInfo.CurrentCulture,
                        _AdornedTextBox.FlowDirection,
                        aTypeface,
                        _AdornedTextBox.FontSize,
                        _AdornedTextBox.Foreground);

                base.OnRender(dc);
                // The label is centred vertically: with ActualHeight 24 and a text height of 16, y
                // is 4. Left places it 3 units from the left edge. For Right, with ActualWidth 100
                // and a text width of 20, x = 100 - (20 + 3) = 77. Center and Stretch both centre
                // it horizontally, which gives x = 40.
                switch (_AdornedTextBox.UnitTextHorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        Point aPointLeft = new Point(3.0, (_AdornedTextBox.ActualHeight - aFormattedText.Height) * 0.5);
                        dc.DrawText(aFormattedText, aPointLeft);
                        break;
                    case HorizontalAlignment.Right:
                        Point aPointRight = new Point(_AdornedTextBox.ActualWidth - (aFormattedText.WidthIncludingTrailingWhitespace + 3.0), (_AdornedTextBox.ActualHeight - aFormattedText.Height) * 0.5);
                        dc.DrawText(aFormattedText, aPointRight);
                        break;
                    case HorizontalAlignment.Center:
                    case HorizontalAlignment.Stretch:
                        Point aPointCenterStretch = new Point((_AdornedTextBox.ActualWidth - aFormattedText.WidthIncludingTrailingWhitespace) * 0.5, (_AdornedTextBox.ActualHeight - aFormattedText.Height) * 0.5);
                        dc.DrawText(aFormattedText, aPointCenterStretch);
                        break;
                }
            }
        }
    }
}
