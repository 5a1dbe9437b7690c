using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class WalkthroughViewModel : BindableObject
    {
        private readonly Func<Task> _close;
        private readonly Func<Task> _moveNext;

        /// <summary>
        /// The page supplies both actions: moveNext shows the next step (or closes on the last one)
        /// and close ends the walkthrough.
        /// </summary>
        public WalkthroughViewModel(Func<Task> close, Func<Task> moveNext)
        {
            _close = close;
            _moveNext = moveNext;
        }

        public ICommand MoveNextCommand => new Command(async () => await _moveNext());

        public ICommand CloseCommand => new Command(async () => await _close());
    }
}
