/*
 * Per-view handler that keeps the add-in, the SolidWorks application, the view cast to ModelView
 * and the owning document handler; both callbacks do nothing and return 0.
 */
using SolidWorks.Interop.sldworks;

namespace DrawingNotes
{
    public class DocView
    {
        ISldWorks iSwApp;
        SwAddin userAddin;
        ModelView mView;
        DocumentEventHandler parent;

        public DocView(SwAddin addin, IModelView mv, DocumentEventHandler doc)
        {
            userAddin = addin;
            mView = (ModelView)mv;
            iSwApp = userAddin.SwApp;
            parent = doc;
        }

        public int OnDestroy(int destroyType)
        {
            return 0;
        }

        public int OnRepaint(int repaintType)
        {
            return 0;
        }
    }

}
