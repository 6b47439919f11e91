/*
 * Captures App.self when created, giving bindings one App reference; the setter changes only this
 * bean's copy.
 */
using System.Windows;

namespace SymeLor.Beans.DataContext
{
    public class GlobalDataContextBean
    {

        // APP的单例
        private App app = App.self;

        public App App
        {
            get { return app; }
            set
            {
                app = value; 
            }
        }
    }
}
