using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DocuwareLibrary.Tests
{
    /// <summary>
    /// Runs code that shows dialogs while a WinForms timer on the same thread hands each form that
    /// opens to close, which must close it; returns the forms it found.
    /// </summary>
    internal static class Dialogs
    {
        internal static List<Form> Run(Action action, Action<Form> close)
        {
            List<Form> seen = new List<Form>();
            using (Timer timer = new Timer() { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !seen.Contains(f)).ToList())
                    {
                        seen.Add(form);
                        close(form);
                    }
                };
                timer.Start();
                action();
            }
            return seen;
        }
    }
}
