using LorraTia.Domain.ActivityCode.Model;

namespace LorraTia.Domain.ActivityCode.Model
{
    //view models are what the api calls control what the api will return and when, if an odata call creates a request for
    //specific values, the view model will only return those values in a many to many relationship only view models despite name

    public class ActivityCodeViewModel
    {
        public ActivityCodeModel activityCode;

        /// <summary>
        /// The model created here is thrown away; the activityCode field stays null until it is
        /// set.
        /// </summary>
        public ActivityCodeViewModel()
        {
            var x = new ActivityCodeModel();
        }
    }
}
