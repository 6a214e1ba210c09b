/*
 * An empty class whose parameterless constructor does nothing.
 */
using System.Windows;
using ValnoRa.Base.Utils;

namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyLayout
    {
        public FlexyLayout()
        {
            
        }
    }
}
