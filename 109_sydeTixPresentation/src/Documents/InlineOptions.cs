namespace sydeTix.Presentation.Documents
{
    // System
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Threading;

    /// <summary>
    /// Inline options attached properties. 
    /// </summary>
    public static class InlineOptions
    {
        #region Private Members

        /// <summary>
        /// Separator for new line.
        /// </summary>
        private static readonly char[] _newLineDelims = new[] { '\r', '\n' };

        /// <summary>
        /// Timer delay used for setting run text and paragraph property.
        /// </summary>
        private static readonly TimeSpan _setPropertyDelay = TimeSpan.FromMilliseconds(10);

        /// <summary>
        /// Tank timer for setting run text property.
        /// </summary>
        private static readonly DispatcherTimer _setRunTextTimer =
            new DispatcherTimer(_setPropertyDelay, DispatcherPriority.DataBind, OnSetRunText, Dispatcher.CurrentDispatcher) { IsEnabled = false };

        /// <summary>
        /// List of runs that need it text property set.
        /// </summary>
        private static readonly List<Run> _setRunList = new List<Run>();

        /// <summary>
        /// Tank timer for setting paragraphs property.
        /// </summary>
        private static readonly DispatcherTimer _setParagraphsTimer =
            new DispatcherTimer(_setPropertyDelay, DispatcherPriority.DataBind, OnSetParagraphs, Dispatcher.CurrentDispatcher) { IsEnabled = false };

        /// <summary>
        /// List of objects that need it paragraphs property set.
        /// </summary>
        private static readonly List<DependencyObject> _setParagraphList = new List<DependencyObject>();

        /// <summary>
        /// The Text property definition.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(InlineOptions), new UIPropertyMetadata(string.Empty, OnTextChanged));

        /// <summary>
        /// The Paragraphs property definition.
        /// </summary>
        public static readonly DependencyProperty ParagraphsProperty =
            DependencyProperty.RegisterAttached("Paragraphs", typeof(string), typeof(InlineOptions), new UIPropertyMetadata(string.Empty, OnParagraphsChanged));

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <param name="obj">Dependency object.</param>
        /// <returns>Text vlaue</returns>
        public static string GetText(DependencyObject obj)
        {
            return (string)obj.GetValue(TextProperty);
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        /// <param name="obj">Dependency object.</param>
        /// <param name="value">Text value.</param>
        public static void SetText(DependencyObject obj, string value)
        {
            // Changes go through OnTextChanged, which copies the value into Run.Text only on the
            // next timer tick.
            obj.SetValue(TextProperty, value);
        }

        /// <summary>
        /// Text changed event handler.
        /// </summary>
        /// <param name="d">Current dependency object.</param>
        /// <param name="e">New value.</param>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Run run = d as Run;
            if (run != null)
            {
                // Changes are batched: every change in the next 10 ms is applied in one tick. A
                // run changed twice is listed twice and simply set twice to its latest value.
                _setRunList.Add(run);
                // Start on a running timer restarts its interval, so steady changes keep putting
                // off the tick.
                _setRunTextTimer.Start();
            }
        }

        /// <summary>
        /// Gets the paragraphs.
        /// </summary>
        /// <param name="obj">Dependency object.</param>
        /// <returns>Paragraph values.</returns>
        public static string GetParagraphs(DependencyObject obj)
        {
            return (string)obj.GetValue(ParagraphsProperty);
        }

        /// <summary>
        /// Sets the paragraphs.
        /// </summary>
        /// <param name="obj">Dependency object.</param>
        /// <param name="value">Paragraphs.</param>
        public static void SetParagraphs(DependencyObject obj, string value)
        {
            obj.SetValue(ParagraphsProperty, value);
        }

        /// <summary>
        /// Paragraphs changed event handler.
        /// </summary>
        /// <param name="d">Current dependency object.</param>
        /// <param name="e">New value.</param>
        private static void OnParagraphsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Any DependencyObject is queued; types without blocks are skipped when the tick runs.
            _setParagraphList.Add(d);
            _setParagraphsTimer.Start();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Sets the text value for run.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private static void OnSetRunText(object sender, EventArgs e)
        {
            // Reads the current attached value at tick time, so only the last value set before the
            // tick is applied.
            foreach (var run in _setRunList)
            {
                run.Text = GetText(run);
            }

            _setRunList.Clear();
            // The timer stops after one batch and starts again only when something changes.
            _setRunTextTimer.Stop();
        }

        /// <summary>
        /// Sets the paragraph values.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private static void OnSetParagraphs(object sender, EventArgs e)
        {
            foreach (var obj in _setParagraphList)
            {
                BlockCollection blocks = null;

                // What kind of object is this?
                if (obj is Section)
                {
                    blocks = ((Section)obj).Blocks;
                }
                else if (obj is TableCell)
                {
                    blocks = ((TableCell)obj).Blocks;
                }
                else if (obj is AnchoredBlock)
                {
                    blocks = ((AnchoredBlock)obj).Blocks;
                }
                else if (obj is FlowDocument)
                {
                    blocks = ((FlowDocument)obj).Blocks;
                }

                // Was the object identified?
                if (blocks != null)
                {
                    // Load new paragraphs
                    var paragraphs = new List<Paragraph>();
                    // Each non-empty line becomes its own paragraph. "a\r\n\r\nb" gives two
                    // paragraphs, because blank lines and the CR/LF pairs collapse. A null value
                    // gives none.
                    foreach (var text in (GetParagraphs(obj) ?? string.Empty).Split(_newLineDelims, StringSplitOptions.RemoveEmptyEntries))
                    {
                        paragraphs.Add(new Paragraph(new Run(text)));
                    }

                    // Set text
                    blocks.Clear();
                    blocks.AddRange(paragraphs);
                }
            }

            // The timer and lists are static and bound to the dispatcher of the thread that first
            // touched this class, so all use must stay on that UI thread.
            _setParagraphList.Clear();
            _setParagraphsTimer.Stop();
        }

        #endregion
    }
}
