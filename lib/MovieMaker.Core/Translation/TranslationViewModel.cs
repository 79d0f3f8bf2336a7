/*
 * Base class for bindable view models. At construction it finds its own properties marked
 * [Translation], fills those that have a key from the string tables and raises change events for
 * all of them. Instances with any such properties go into a static list of weak references, and a
 * language change reruns the same step on every instance still alive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MovieMaker.Translation
{
    /// <summary>
    /// Change notification, plus the [Translation] properties: those with a key are filled from
    /// it, and all of them are raised again when the language changes.
    /// </summary>
    public class TranslationViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The view models with translated properties, held weakly so a language change does not
        /// keep them alive.
        /// </summary>
        private static readonly List<WeakReference<TranslationViewModel>> _translated = new List<WeakReference<TranslationViewModel>>();

        private readonly List<PropertyInfo> _translationProperties;

        static TranslationViewModel()
        {
            // The static constructor subscribes this handler once per process, and Translate runs
            // on whichever thread calls SetLanguage.
            LanguageExtend.LanguageChanged += () =>
            {
                List<TranslationViewModel> alive;
                lock (_translated)
                {
                    _translated.RemoveAll(r => !r.TryGetTarget(out _));
                    // The live targets are copied out under the lock and translated after it, so
                    // property setters and change handlers never run while the list is locked.
                    alive = _translated.Select(r => r.TryGetTarget(out var vm) ? vm : null).Where(vm => vm != null).ToList();
                }
                alive.ForEach(vm => vm.Translate());
            };
        }

        public TranslationViewModel()
        {
            // This reads the properties of the runtime type, non-public ones included, so a
            // derived class's marked properties are found from this base constructor.
            _translationProperties = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.IsDefined(typeof(TranslationAttribute), true)).ToList();
            if (_translationProperties.Count == 0)
            {
                return;
            }
            Translate();
            lock (_translated)
            {
                _translated.RemoveAll(r => !r.TryGetTarget(out _));
                _translated.Add(new WeakReference<TranslationViewModel>(this));
            }
        }

        private void Translate()
        {
            foreach (var property in _translationProperties)
            {
                string key = property.GetCustomAttribute<TranslationAttribute>(true).Key;
                // A property without a key, or a read-only one, is not set; its change event is
                // still raised, so bindings reread a getter that translates itself.
                if (key != null && property.CanWrite)
                {
                    property.SetValue(this, key._T());
                }
                OnPropertyChanged(property.Name);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            // The lambda must be a plain member access such as () => Name; any other body makes
            // the cast throw.
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
