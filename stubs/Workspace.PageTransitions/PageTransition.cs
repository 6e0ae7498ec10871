// Stand-in for the Workspace.PageTransitions library, which no registry here serves: shows one
// page at a time, fading each new page in.
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Workspace.PageTransitions
{
    /// <summary>
    /// Holds the page on screen; ShowPage puts another in its place.
    /// </summary>
    public class PageTransition : UserControl
    {
        public void ShowPage(UserControl page)
        {
            Content = page;
            page.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
        }
    }
}
