using System;

namespace Game.Core
{
    /// <summary>
    /// Data a view shows. Setters call PropChanged with the property's name; the view that owns
    /// the model hears it through PropertyChanged.
    /// </summary>
    public class ViewModel
    {
        public event Action<string> PropertyChanged;

        public void PropChanged(string rPropName)
        {
            Action<string> rHandler = PropertyChanged;
            if (rHandler != null)
            {
                rHandler(rPropName);
            }
        }
    }
}
