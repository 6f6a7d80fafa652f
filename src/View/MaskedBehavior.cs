/*
 * Formats an Entry's text as the user types, following a mask in which each 'X' is a free
 * character and any other character is a literal inserted automatically. Setting Mask precomputes
 * the literal positions. The TextChanged handler attached to the Entry then trims overlong input
 * and inserts any missing literals.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace RalraVan.Cobranzas.View
{
    public class MaskedBehavior : Behavior<Entry>
    {
        IDictionary<int, char> _positions;
        string _mask = "";

        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void SetPositions()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }
            var positions = new Dictionary<int, char>();
            for (int i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                {
                    // Keys are zero-based indexes into the mask; for "XX/XX" the map holds only
                    // {2: '/'}.
                    positions.Add(i, Mask[i]);
                }
            }
            _positions = positions;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var text = entry.Text;
            if (string.IsNullOrWhiteSpace(text) || _positions == null) { return; }

            if (text.Length > _mask.Length)
            {
                // Only the last character is dropped, which covers one typed key; the assignment
                // raises TextChanged again, and the handler re-runs on the shortened text.
                entry.Text = text.Remove(text.Length - 1);
                return;
            }

            foreach (var position in _positions)
            {
                if (text.Length >= position.Key + 1)
                {
                    var value = position.Value.ToString();
                    if (text.Substring(position.Key, 1) != value)
                    {
                        // Example with mask "XX/XX": the typed text "123" has '3' at index 2, so
                        // '/' is inserted there, giving "12/3".
                        text = text.Insert(position.Key, value);
                    }
                }
            }

            if (entry.Text != text)
            {
                // Assigned only when something changed, because each assignment raises TextChanged
                // and re-runs this handler.
                entry.Text = text;
            }
        }
    }
}
