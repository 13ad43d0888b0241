/*
 * Pairs a read-only key with a mutable class-typed value and raises PropertyChanged named "Value"
 * only when the setter receives a value that differs by CompareTo. Pairs order by key first, then
 * by value. The relational operators go through CompareTo and treat a null pair as lower than any
 * non-null pair. Constructors set the value without raising the event.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace De.Lantavo.TrackSystem
{
    public class LantavoObservableKeyValuePair<TKey, TValue> : INotifyPropertyChanged, IComparable<LantavoObservableKeyValuePair<TKey, TValue>>
        where TValue : class, IComparable<TValue>
        where TKey : IComparable<TKey>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TKey Key { get; }

        private TValue _value;
        /// <summary>
        /// Change is judged by CompareTo, not reference, so assigning an equal but distinct
        /// instance keeps the old object and stays silent. Null to null is silent too, while
        /// setting null over a non-null value always notifies.
        /// </summary>
        public TValue Value
        {
            get => _value;
            set
            {
                if (_value == null)
                {
                    if (value != null)
                    {
                        _value = value;
                        OnPropertyChanged("Value");
                    }
                }
                else
                {
                    if (value == null || _value.CompareTo(value) != 0)
                    {
                        _value = value;
                        OnPropertyChanged("Value");
                    }
                }
            }
        }

        private void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(
                this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value directly, so no PropertyChanged fires; the key-only constructor leaves
        /// Value null.
        /// </summary>
        public LantavoObservableKeyValuePair(TKey key, TValue value)
        {
            this.Key = key;
            this._value = value;
        }

        public LantavoObservableKeyValuePair(TKey key)
        {
            this.Key = key;
        }

        /// <summary>
        /// A null other sorts first, giving 1. Example: keys 3 and 3 with values "a" and "b" give a
        /// key result of 0, then a negative value result, so this pair precedes other.
        /// </summary>
        public int CompareTo(LantavoObservableKeyValuePair<TKey, TValue> other)
        {
            if (other == null)
                return 1;

            int cmpKey = this.Key.CompareTo(other.Key);
            // A null Value ranks below any other Value, as null pairs do in the operators.
            if (cmpKey == 0)
                cmpKey = this.Value == null ? (other.Value == null ? 0 : -1) : this.Value.CompareTo(other.Value);

            return cmpKey;
        }

        /// <summary>
        /// A null left operand is never greater; a null right operand makes any non-null left
        /// greater via CompareTo returning 1.
        /// </summary>
        public static bool operator >(
            LantavoObservableKeyValuePair<TKey, TValue> operand1,
            LantavoObservableKeyValuePair<TKey, TValue> operand2)
        {
            if (operand1 == null)
                return false;

            return operand1.CompareTo(operand2) > 0;
        }

        /// <summary>
        /// A null left operand is less only than a non-null right operand.
        /// </summary>
        public static bool operator <(
            LantavoObservableKeyValuePair<TKey, TValue> operand1,
            LantavoObservableKeyValuePair<TKey, TValue> operand2)
        {
            if (operand1 == null)
                return operand2 != null;
            else
                return operand1.CompareTo(operand2) < 0;
        }

        /// <summary>
        /// Null on the left is greater than or equal only to null.
        /// </summary>
        public static bool operator >=(
            LantavoObservableKeyValuePair<TKey, TValue> operand1,
            LantavoObservableKeyValuePair<TKey, TValue> operand2)
        {
            if (operand1 == null)
                return operand2 == null;
            else
                return operand1.CompareTo(operand2) >= 0;
        }

        /// <summary>
        /// Null on the left is less than or equal to everything, including null.
        /// </summary>
        public static bool operator <=(
            LantavoObservableKeyValuePair<TKey, TValue> operand1,
            LantavoObservableKeyValuePair<TKey, TValue> operand2)
        {
            if (operand1 == null)
                return true;
            else
                return operand1.CompareTo(operand2) <= 0;
        }

        /// <summary>
        /// The invariant culture keeps formatting the same on every locale; a null value prints as
        /// the placeholder text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Key={0}, Value={1}",
                this.Key, this.Value != null ? this.Value.ToString() : "<n.a.>");
        }
    }
}
