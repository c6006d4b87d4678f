/*
 * Models implementing it expose INotifyPropertyChanged's event, redeclared here.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Simplify.Core.Models
{
    public interface IBaseClass : INotifyPropertyChanged
    {
        event PropertyChangedEventHandler PropertyChanged;
    }
}
