using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welreTix.client.ServiceModels.Abstractions;

namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// A ticket comment; IsFullsize is the view's expanded state that ToggleFullsize flips.
    /// </summary>
    public class CommentDto : ObservableObject
    {
        private bool _isFullsize;
        private ICommand _toggleFullsize;

        public Guid CommentId { get; set; } = Guid.Empty;

        public bool IsFullsize
        {
            get => _isFullsize;
            set => SetProperty(ref _isFullsize, value);
        }

        public ICommand ToggleFullsize => _toggleFullsize ?? (_toggleFullsize = new RelayCommand(() => IsFullsize = !IsFullsize));
    }
}
