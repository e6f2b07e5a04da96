/*
 * Keeps the new-layer dialog's site material list in step with the model. On load it sets window
 * behaviour and builds the list. Handlers attached to static model events rebuild the list when a
 * material is edited or deleted. ModelEventsAddHandler binds a private method by name and returns
 * the delegate, so Dispose can detach the same instance when the window closes.
 */
using DevExpress.Xpf.Core;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;

namespace ZaltaLix.Controls
{
    public partial class NewLayer : Window, IDisposable
    {
        private void NewLayer_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            TrimbleShim.TBCMainWindow.SetHelpTopic(null);
            BuildSiteMaterialList(0u);
            WindowExtensions.HideMinMaxButtons(this);
            this.ctrlName.Focus();
        }

        private void NewLayer_Closed(object sender, EventArgs e)
        {
            // Closing detaches the handlers so the static events stop calling into a closed
            // window.
            Dispose();
        }

        public void Dispose()
        {
            // The null target matches static events, and removal only succeeds with the exact
            // delegates returned at registration.
            EntityEdited_EventInfo.RemoveEventHandler(null, EntityEditedHandler);
            EntityDeleting_EventInfo.RemoveEventHandler(null, EntityDeletedHandler);
        }

        #region Helper methods
        private void ModelEvents_EntityEdited(object sender, object e)
        {
            dynamic project = ((dynamic)e).Project;
            if (project == null) return;

            var myEntity = project.Concordance.Lookup(((dynamic)e).EntitySerialNumber);
            if (myEntity == null) return;

            // Only edits to material entities trigger a rebuild, and topsoil/landscape and
            // nonspecific subgrade materials are excluded.
            if (!TrimbleShim.MyIs(myEntity, TrimbleShim.MaterialBaseType))
                return;
            if (TrimbleShim.MyIs(myEntity, TrimbleShim.TopsoilLandscapeType))
                return;
            if (TrimbleShim.MyIs(myEntity, TrimbleShim.NonspecificSubgradeType))
                return;

            BuildSiteMaterialList(0u);
        }

        private void ModelEvents_EntityDeleting(object sender, object e)
        {
            dynamic project = ((dynamic)e).Project;
            if (project == null) return;

            // The material still exists while it is being deleted, so the rebuild leaves its serial
            // out; BuildSiteMaterialList skips the material kinds that it does not list.
            var myEntity = project.Concordance.Lookup(((dynamic)e).EntitySerialNumber);
            if (TrimbleShim.MyIs(myEntity, TrimbleShim.MaterialBaseType))
                BuildSiteMaterialList((uint)myEntity.SerialNumber);
        }

        private Delegate ModelEventsAddHandler(EventInfo eventInfo, string method)
        {
            // The handler is looked up by name among private instance methods, then bound to this
            // window with the event's delegate type, so its signature must match that type.
            MethodInfo mAddHandler = typeof(NewLayer).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            Delegate dAddHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, mAddHandler);
            eventInfo.AddEventHandler(null, dAddHandler);
            return dAddHandler;
        }
        #endregion
    }
}
