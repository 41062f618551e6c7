/*
 * Displays text with simple asterisk emphasis in a TextBlock: **text** becomes a bold run and
 * *text* an italic run. Setting RstText triggers a reparse. Parse rewrites the asterisks into tag
 * strings, then walks the text with a stack of open markups and emits one Run per stretch between
 * tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SelsaTo.Gui
{
    public class RstTextBlock : TextBlock
    {
        enum Markup { BOLD, ITALIC, NORMAL };

        private static Dictionary<string, Markup> markups = new Dictionary<string, Markup> {
        { "<BOLD>",    Markup.BOLD },
        { "<ITALIC>",  Markup.ITALIC }
  };

        public string RstText
        {
            get { return (string)GetValue(RstTextProperty); }
            set { SetValue(RstTextProperty, value); }
        }

        public static readonly DependencyProperty RstTextProperty =
        DependencyProperty.Register("RstText", typeof(string),
        typeof(RstTextBlock), new PropertyMetadata(string.Empty, new PropertyChangedCallback(RstTextChanged)));

        private static void RstTextChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            RstTextBlock rstText = (RstTextBlock)d;
            rstText.UpdateText();
        }

        private void UpdateText()
        {
            // Empty or whitespace-only text, including the empty default, just clears the inlines.
            if (!string.IsNullOrWhiteSpace(this.RstText))
            {
                this.Inlines.Clear();
                var paragraph = Parse(this.RstText);
                // The loop walks a list snapshot rather than the paragraph's live inline
                // collection.
                foreach (Inline inline in paragraph.Inlines.ToList())
                {
                    this.Inlines.Add(inline);

                }
            }
            else
            {
                this.Inlines.Clear();
            }
        }

        public static Paragraph Parse(string rstText)
        {
            System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
            Run run = new Run();
            System.Collections.Generic.Stack<Markup> stackMarker = new System.Collections.Generic.Stack<Markup>();
            int index = 0;
            // Double asterisks must be replaced first; otherwise each asterisk would become its
            // own italic tag.
            rstText = rstText.Replace("**", "<BOLD>");
            rstText = rstText.Replace("*", "<ITALIC>");
            // For "a **b** c", the text becomes "a <BOLD>b<BOLD> c". The first pass emits plain "a
            // " and stops on the tag, and the next pass pushes BOLD and skips the six-character
            // tag. The third pass finds BOLD on top of the stack, so "b" is emitted bold and the
            // closing tag skipped. The rest has no tag left and becomes plain " c".
            while (index < rstText.Length)
            {
                Markup markup;
                int newIndex = IndexOfMarkup(rstText, index, out markup);
                // A markup that differs from the top of the stack is an opening tag, so the text
                // before it stays plain. A matching markup closes the span and keeps its
                // formatting.
                if ((stackMarker.Count == 0) || (stackMarker.Peek() != markup))
                {
                    stackMarker.Push(markup);
                    markup = Markup.NORMAL;
                }
                if (newIndex == -1)
                {
                    run = new Run();
                    ApplyFormatting(run, markup);
                    run.Text = rstText.Substring(index);
                    paragraph.Inlines.Add(run);
                    break;
                }
                else if (newIndex > index)
                {
                    run = new Run();
                    stackMarker.Pop();
                    ApplyFormatting(run, markup);
                    run.Text = rstText.Substring(index, newIndex - index);
                    paragraph.Inlines.Add(run);
                    index = newIndex + getMarkerSize(markup);
                }
                else
                {
                    index = index + getMarkerSize(stackMarker.Peek());
                }
            }

            return paragraph;

        }

        private static int getMarkerSize(Markup markup)
        {
            // NORMAL has no dictionary entry, so FirstOrDefault returns a pair with a null key and
            // the size is 0.
            KeyValuePair<string, Markup> keyValuePair = markups.FirstOrDefault(p => p.Value == markup);
            if (!string.IsNullOrEmpty(keyValuePair.Key))
            {
                if (keyValuePair.Value == Markup.NORMAL)
                {
                    return 0;
                }

                return keyValuePair.Key.Length;
            }

            return 0;
        }

        private static int IndexOfMarkup(string rstText, int startIndex,
        out Markup markup)
        {
            // Finds the earliest tag at or after startIndex, or returns -1 with NORMAL when none
            // remains.
            markup = Markup.NORMAL;
            int index = -1;
            foreach (KeyValuePair<string, Markup> pair in markups)
            {
                int indexPair = rstText.IndexOf(pair.Key, startIndex);
                if (indexPair >= 0 && (index == -1 || indexPair < index))
                {
                    markup = pair.Value;
                    index = indexPair;
                }
            }
            return index;
        }

        private static void ApplyFormatting(Run run, Markup markup)
        {
            switch (markup)
            {
                case Markup.BOLD:
                    run.FontWeight = FontWeights.Bold;
                    break;
                case Markup.ITALIC:
                    run.FontStyle = FontStyles.Italic;
                    break;
            }
        }
    }
}
