/*
 * Hosts the wizard as a page function. On start it navigates to the first wizard page. When that
 * page returns, it passes the result to WizardReturn subscribers and then ends itself.
 * WizardReturnEventArgs carries that result.
 */
using System;
using System.Windows.Navigation;
using System.Windows;
using ODFWizard.View;



namespace ODFWizard
{
    public class WizardLauncher : PageFunction<WizardResult>
    {
        private WizardReturnEventHandler wIzardReturnHandler;
        public event WizardReturnEventHandler WizardReturn
        {
            add { this.wIzardReturnHandler += value; }
            remove { this.wIzardReturnHandler -= value; }
        }
        
      

        protected override void Start()
        {
            base.Start();
            // Keeps this instance alive in navigation history while the wizard page is shown.
            this.KeepAlive = true;
            ODFWizardDevies wizardPage = new ODFWizardDevies();
            wizardPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);
            this.NavigationService.Navigate(wizardPage);
        }

     

        public void wizardPage_Return(Object sender, ReturnEventArgs<WizardResult> e)
        {
         
            if (this.wIzardReturnHandler != null)
            {
                this.wIzardReturnHandler(this, new WizardReturnEventArgs(e.Result));
            }
          


            // Returning null ends this page function after subscribers have seen the result, so
            // its own Return carries no result.
            this.OnReturn(null);
        }
    }

    public class WizardReturnEventArgs
    {
        private WizardResult result;

       
        public WizardReturnEventArgs(WizardResult result)
        {
            this.result = result;
        }
        public WizardResult Result
        {
            get { return this.result; }
        }
    }
}
