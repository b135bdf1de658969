/*
 * Debounces a search bar. Every text change bumps a version counter and then either runs the bound
 * command at once or starts a one-shot timer. That timer runs the command only if no newer change
 * came in meanwhile. The command receives the bar's current Text and is skipped when CanExecute
 * refuses it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.Controls
{
    /// <summary>
    /// A search bar that runs TextChangedCommand once the user has stopped typing for
    /// TextChangedDelay milliseconds (at once when the delay is 0).
    /// </summary>
    public class ExtSearchBar : SearchBar
    {
        public static readonly BindableProperty TextChangedDelayProperty =
            BindableProperty.Create(nameof(TextChangedDelay), typeof(int), typeof(ExtSearchBar), 0);

        public static readonly BindableProperty TextChangedCommandProperty =
            BindableProperty.Create(nameof(TextChangedCommand), typeof(ICommand), typeof(ExtSearchBar), null);

        public static readonly BindableProperty HasFilterIconProperty =
            BindableProperty.Create(nameof(HasFilterIcon), typeof(bool), typeof(ExtSearchBar), true);

        /// <summary>
        /// Counts text changes. Each timer callback compares the value it captured with this one to
        /// tell whether it is still the latest.
        /// </summary>
        private int textVersion;

        public int TextChangedDelay
        {
            get { return (int)GetValue(TextChangedDelayProperty); }
            set { SetValue(TextChangedDelayProperty, value); }
        }

        public ICommand TextChangedCommand
        {
            get { return (ICommand)GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        public bool HasFilterIcon
        {
            get { return (bool)GetValue(HasFilterIconProperty); }
            set { SetValue(HasFilterIconProperty, value); }
        }

        public ExtSearchBar()
        {
            TextChanged += OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // With a delay of 300 ms, typing at 0 and 100 ms yields versions 1 and 2. The first
            // timer fires at 300 ms, finds 2 and does nothing; the second fires at 400 ms and runs
            // the command.
            var version = ++textVersion;

            if (TextChangedDelay <= 0)
            {
                ExecuteTextChangedCommand();
                return;
            }

            Device.StartTimer(TimeSpan.FromMilliseconds(TextChangedDelay), () =>
            {
                // Only the last change within the delay runs the command.
                if (version == textVersion)
                {
                    ExecuteTextChangedCommand();
                }
                // Returning false stops the timer, so each change schedules exactly one tick.
                return false;
            });
        }

        private void ExecuteTextChangedCommand()
        {
            // Text is read when the command runs, not when the change happened, so a delayed run
            // sees the latest text.
            var command = TextChangedCommand;
            if (command != null && command.CanExecute(Text))
            {
                command.Execute(Text);
            }
        }
    }
}
