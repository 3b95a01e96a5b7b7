/*
 * A COM-visible entry point opens the onboarding form for the given URL and token. It returns
 * false only when creating or showing that form throws, and otherwise true.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace ZalsaLix.APX.UI
{
    [ComVisible(true)]
    [Guid("c305806d-1eb8-4aae-85d9-07854a4eb2c5")]
    public class Registration : IRegistration
    {
        public bool Apply(string apxUrl, string token)
        {
            try
            {
                var onboardingForm = new OnboardingForm();
                onboardingForm.Show(apxUrl, token);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
