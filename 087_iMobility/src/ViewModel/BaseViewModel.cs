using System;
using System.Windows;
using System.Windows.Threading;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Threading;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Base class of the view models: the form status the pages show, the end of an
    /// asynchronous init (FinishInit) and SDK work run on another dispatcher while this one keeps
    /// pumping (AsyncPerformOperation).
    /// </summary>
    public abstract class BaseViewModel : BaseModel, IDisposable
    {
        static readonly IAppLog _log = new AppLog("VM:", true);

        EnumFormStatus _formStatus;

        /// <summary>
        /// The UI dispatcher, captured once for all view models; with no application it is the
        /// dispatcher of the thread that first touches this class.
        /// </summary>
        static BaseViewModel()
        {
            var app = Application.Current;
            Dispatcher = (app != null) ? app.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        public static DispatcherEx Dispatcher { get; private set; }

        public EnumFormStatus FormStatus
        {
            get { return _formStatus; }
            set { SetValue(ref _formStatus, value, "FormStatus", "IsInitialized", "IsInitializing", "IsOperationInProgress"); }
        }

        public bool IsInitialized
        {
            get { return FormStatus != EnumFormStatus.INITIALIZING; }
        }

        public bool IsInitializing
        {
            get { return FormStatus == EnumFormStatus.INITIALIZING; }
        }

        /// <summary>
        /// The dispatcher AsyncPerformOperation runs its work on: the SDK's by default.
        /// </summary>
        protected virtual DispatcherEx AsyncDispatcher
        {
            get { return App.SdkDispatcher; }
        }

        /// <summary>
        /// Ends the init: the form leaves INITIALIZING, what loading changed is not dirty, and the
        /// view reads every property again, since loading writes backing fields directly.
        /// </summary>
        protected virtual void FinishInit()
        {
            FormStatus = EnumFormStatus.CLEAR_MESSAGE;
            IsDirty = false;
            OnAllPropertiesChanged();
        }

        /// <summary>
        /// Ends the init with the status the form shows, e.g. a failed load.
        /// </summary>
        protected void FinishInit(EnumFormStatus formStatus)
        {
            FinishInit();
            FormStatus = formStatus;
        }

        public bool IsOperationInProgress
        {
            get { return FormStatus == EnumFormStatus.OPERATION_INPROGRESS; }
        }

        /// <summary>
        /// Raises PropertyChanged for each of the names, for values derived from others.
        /// </summary>
        public void OnPropertiesChanged(params string[] propertyNames)
        {
            foreach (string name in propertyNames)
            {
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Runs the operation on AsyncDispatcher and returns its result; the calling dispatcher
        /// keeps processing its queue until the operation is done. A thrown exception is logged
        /// and gives the type's default (false for a success flag).
        /// </summary>
        protected T AsyncPerformOperation<T>(Func<T> operation)
        {
            var dispatcher = AsyncDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                return Perform(operation);
            }
            T result = default(T);
            var frame = new DispatcherFrame();
            dispatcher.BeginInvoke(() =>
            {
                result = Perform(operation);
                frame.Continue = false;
            });
            System.Windows.Threading.Dispatcher.PushFrame(frame);
            return result;
        }

        protected void AsyncPerformOperation(Action operation)
        {
            AsyncPerformOperation(() => { operation(); return true; });
        }

        static T Perform<T>(Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (Exception e)
            {
                _log.Error(e);
                return default(T);
            }
        }

        /// <summary>
        /// View models are not copied: Clone gives null.
        /// </summary>
        public override object Clone()
        {
            return null;
        }

        #region IDisposable

        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        #endregion
    }
}
