/*
 * Gives view models property change notification and a command factory. Commands hold a required
 * execute delegate and an optional can-execute delegate. They raise CanExecuteChanged through
 * CommandManager's requery event instead of notifying on their own.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace RenvaRen.ViewModel
{
    /// <summary>
    /// ビューモデルの基底クラス（プロパティ変更通知とコマンド作成）
    /// </summary>
    internal abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // The name must match a bound property for WPF to refresh it; with no subscribers
            // nothing happens.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// コマンドを作成する（実行可否はCommandManagerの再評価に合わせて通知する）
        /// </summary>
        protected ICommand CreateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            return new RelayCommand(execute, canExecute);
        }

        private sealed class RelayCommand : ICommand
        {
            private readonly Action<object> mExecute;
            private readonly Func<object, bool> mCanExecute;

            public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
            {
                this.mExecute = execute;
                this.mCanExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged
            {
                // Handlers are hooked to CommandManager.RequerySuggested, so WPF asks CanExecute
                // again when it re-evaluates commands, not when view model state changes.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            /// <summary>
            /// With no can-execute delegate the command is always enabled.
            /// </summary>
            public bool CanExecute(object parameter) => this.mCanExecute?.Invoke(parameter) ?? true;

            public void Execute(object parameter) => this.mExecute(parameter);
        }
    }
}
