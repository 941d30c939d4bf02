/*
 * Holds the status bar text: a status line that starts as "Starting..." and is replaced by each
 * ApplicationStatusMessage, and a version label built once from this assembly's version when the
 * view model is created.
 */
using ObveZa.SharedServices.Messenger.Messages;
using MvvmCross.ViewModels;
using PressureSensorViewer.Core.Services;
using System;
using System.Diagnostics.CodeAnalysis;

namespace PressureSensorViewer.DesktopApp.ViewModels.Root
{
    public class ApplicationStatusBarViewModel : MvxViewModel
    {
        private string _applicationStatus = "Starting...";
        public string ApplicationStatus
        {
            get { return _applicationStatus; }
            set
            {
                if (_applicationStatus != value)
                {
                    _applicationStatus = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string AssemblyVersion { get; private set; }

        private readonly ApplicationMessengerService _messenger;

        public ApplicationStatusBarViewModel(ApplicationMessengerService messenger)
        {
            _messenger = messenger;
            _messenger.Register<ApplicationStatusMessage>(this, UpdateApplicationStatus);
            Startup();
        }

        /// <summary>
        /// Builds the label as "Version: " plus the assembly version plus " - Beta". If no version
        /// is available, the null concatenates as empty, giving "Version:  - Beta".
        /// </summary>
        [MemberNotNull(nameof(AssemblyVersion))]
        private void Startup()
        {
            AssemblyVersion = $"Version: " + GetType().Assembly.GetName()?.Version?.ToString() + " - Beta";
        }

        private void UpdateApplicationStatus(ApplicationStatusMessage message)
        {
            ApplicationStatus = message.Message;
        }
    }

}
