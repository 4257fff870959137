using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace ZaldeZo
{
   /// <summary>Use this class to present multiple HostedPanel instances in a designer environment. It maintains 
   /// size and position and takes care of all the messy work relating to these issues.
   /// </summary>
   [Designer(typeof(PanelsHostDesigner))]
   public class PanelsHost : Panel
   {
      /// <summary>Raised when the a different HostedPanel is selected in this host.
      /// </summary>
      public event SelectedPanelChangedHandler SelectedPanelChanged;

      /// <summary>Raised just BEFORE the active panel gets changed into a new panel. Will not trigger if the 
      /// selected panel was the same instance as the new one.
      /// </summary>
      public event SelectedPanelChangedHandler SelectedPanelChanging;

      /// <summary>Specifies the direction of panel changes in a TabControl host style control.
      /// </summary>
      public sealed class HostedPanelEventArgs : EventArgs
      {
         /// <summary>This is the selected panel.
         /// </summary>
         public HostedPanel SelectedPanel;

         /// <summary>Constructor.
         /// </summary>
         /// <param name="selectedPanel">The selected panel to report.</param>
         public HostedPanelEventArgs(HostedPanel selectedPanel)
         {
            this.SelectedPanel = selectedPanel;
         }
      }

      /// <summary>Handles raising the SelectedPanelChanged event.
      /// </summary>
      /// <param name="sender">Reference to this PanelsHost instance.</param>
      /// <param name="e">The new selected panel.</param>
      public virtual void OnSelectedPanelChanged(object sender, HostedPanelEventArgs e)
      {
         if (this.SelectedPanelChanged != null)
            SelectedPanelChanged(sender, e);
      }

      /// <summary>Handles raising the SelectedPanelChanging event.
      /// </summary>
      /// <param name="sender">Reference to this PanelsHost instance.</param>
      /// <param name="e">The new selected panel.</param>
      public virtual void OnSelectedPanelChanging(object sender, HostedPanelEventArgs e)
      {
         if (this.SelectedPanelChanging != null)
            SelectedPanelChanging(sender, e);
      }

      /// <summary>Handler method for the SelectedPanelChanging and SelectedPanelChanged events.
      /// </summary>
      /// <param name="sender">Reference to the HostedPanelEventArgs instance raising the event.</param>
      /// <param name="e">HostedPanelEventArgs related data.</param>
      public delegate void SelectedPanelChangedHandler(object sender, HostedPanelEventArgs e);

      /// <summary>The currently selected HostedPanel.
      /// </summary>
      private HostedPanel _selectedPanel;

      /// <summary>Check out the HostedPanels property if you need details on the hosted controls
      /// </summary>
      [Browsable(false)]
      public ControlCollection HostedPanels
      {
         get { return Controls; }
      }

      /// <summary>The currently selected panel in this host.
      /// </summary>
      [Editor(typeof(HostedPanelsEditor), typeof(UITypeEditor))]
      public virtual HostedPanel SelectedPanel
      {
         get { return _selectedPanel; }
         set
         {
            if (value != null)
            {
               if (value.Parent == this)
               {
                  if (value != this.SelectedPanel)
                  {
                     _selectedPanel = value;
                     // _selectedPanel is set before Changing is raised, so Changing handlers
                     // already see the new panel through SelectedPanel and cannot cancel the
                     // change.
                     this.OnSelectedPanelChanging(this, new HostedPanelEventArgs(_selectedPanel));
                     // The new panel is shown before the others are hidden, so there is never a
                     // moment with no panel visible.
                     _selectedPanel.Visible = true;
                     foreach (Control ctl in Controls)
                     {
                        if (ctl is HostedPanel)
                        {
                           HostedPanel panel = ctl as HostedPanel;

                           if (panel != _selectedPanel)
                              panel.Visible = false;
                        }
                     }

                     this.OnSelectedPanelChanged(this, new HostedPanelEventArgs(_selectedPanel));
                  }
               }
               else
                  throw new Exception("Hosted panel is not child of its host, please move or re-add the panel to the proper host.");
            }
         }
      }

      /// <summary>Returns the index of the selected panel or -1 if unavailable or nothing selected.
      /// </summary>
      public virtual int SelectedIndex
      {
         get
         {
            // Index comes from HostedPanel. The setter below only bounds-checks against Controls,
            // and a non-HostedPanel at that index becomes null, which the SelectedPanel setter
            // ignores.
            if (SelectedPanel != null)
               return SelectedPanel.Index;

            return -1;
         }
         set
         {
            if (value >= 0 && value < Controls.Count)
               SelectedPanel = Controls[value] as HostedPanel;
         }
      }

      /// <summary>Override to handle the moving and resizing of the HostedPanel when it is just added.
      /// </summary>
      protected override void OnControlAdded(ControlEventArgs e)
      {
         if (e.Control is HostedPanel)
         {
            e.Control.Move += Control_Move;
            e.Control.SizeChanged += Control_SizeChanged;
            e.Control.ParentChanged += Control_ParentChanged;

            // The panel is fitted to the host at once, because Move and SizeChanged are only
            // raised on later changes.
            Control_SizeChanged(e.Control, EventArgs.Empty);
            Control_Move(e.Control, EventArgs.Empty);
         }

         base.OnControlAdded(e);
      }

      /// <summary>Overide for selecting a new HostedPanel when the selected one is removed.
      /// </summary>
      protected override void OnControlRemoved(ControlEventArgs e)
      {
         // The removed panel is no longer selected; the first child takes its place when it is
         // another hosted panel.
         if (SelectedPanel == e.Control)
         {
            _selectedPanel = null;
            if (this.Controls.Count > 0)
            {
               if((Controls[0] is HostedPanel) && Controls[0] != e.Control)
                  SelectedPanel = (HostedPanel)Controls[0];
            }
         }

         base.OnControlRemoved(e);
      }
     
      /// <summary>Handles the issuing of location changes in the children HostedPanels whenever this one changes parents.
      /// </summary>
      protected void Control_ParentChanged(object sender, EventArgs e)
      {
         Control child = (Control)sender;

         if (child.Parent != null)
         {
            // A hosted panel moved to another parent is pulled back into this host, so it can only
            // leave by being removed (parent set to null). The handlers stay attached even after
            // removal.
            if (child.Parent != this)
               child.Parent = this;
         }
      }

      /// <summary>Resize the children HostedPanels to fit exactly the hosts.
      /// </summary>
      protected virtual void Control_SizeChanged(object sender, EventArgs e)
      {
         Control panel = (Control)sender;
         // Setting Size raises SizeChanged again; the second call sets the same size, so the loop
         // stops there.
         panel.Size = ClientRectangle.Size;
      }

      /// <summary>Fix location of child panel to (0, 0).
      /// </summary>
      protected virtual void Control_Move(object sender, EventArgs e)
      {
         Control panel = (Control)sender;
         panel.Location = new Point(0, 0);
      }

      /// <summary>Selects a new panel by name. 
      /// </summary>
      /// <param name="name">The name of the panel to look for and select.</param>
      public void SelectPanel(string name)
      {
         // Casts every child to HostedPanel, so any other control in Controls throws
         // InvalidCastException. Only the first panel with a matching name is selected, and if
         // none matches nothing changes.
         foreach (HostedPanel item in Controls)
         {
            if (item.Name == name)
            {
               this.SelectedPanel = item;
               break;
            }
         }
      }

      /// <summary>Fix size of the selected HostedPanel if the this host instance is resized.
      /// </summary>
      protected override void OnResize(EventArgs e)
      {
         // Every hosted panel is resized, not only the selected one, so switching panels shows no
         // stale size.
         foreach (Control c in Controls)
         {
            if (c is HostedPanel)
               c.Size = ClientRectangle.Size;
         }

         base.OnResize(e);
      }
   }
}
