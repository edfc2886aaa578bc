/*
 * Builds the choices for linking a note to a custom property of one component inside the assembly
 * that a drawing view shows. The constructor finds that assembly among the active drawing's views
 * and walks its active configuration's component tree into a map from path to document. It then
 * fills ComponentPaths from that map, sorted by file name. Setting SelectedComponentPath reloads
 * PropNames from that component's document-level custom properties. OK reads the chosen property's
 * current value, builds NewChildPropItem and raises OnRequestClose, while Cancel only raises
 * OnRequestClose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using DrawingNotes.Notes;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using SolidWorks.Interop.sldworks;

namespace DrawingNotes
{
    /// <summary>
    /// Picks a component of the assembly shown in the child-link drawing view and one of its custom
    /// properties. NewChildPropItem keeps a null DwgNoteText until a link is made.
    /// </summary>
    public class AssyChildPropViewModel : ViewModelBase
    {
        /// <summary>
        /// Both commands invoke this without a null check, so a subscriber must be attached before
        /// either command can run.
        /// </summary>
        public event EventHandler OnRequestClose;
        public LinkItem NewChildPropItem { get; private set; } = new LinkItem();
        public ObservableCollection<string> ComponentPaths { get; }
        public ICommand OKCommand { get; }
        public ICommand CancelCommand { get; }
        private ISldWorks _iSwApp;
        private string _assyPath = "";
        /// <summary>
        /// Keys are component file paths as GetPathName returns them, and values are the loaded
        /// documents. AddComponents fills it once in the constructor, and the SelectedComponentPath
        /// setter looks paths up in it.
        /// </summary>
        private Dictionary<string, ModelDoc2> _components = new Dictionary<string, ModelDoc2>();
        private string _selectedComponentPath;
        private ObservableCollection<string> _propNames = new ObservableCollection<string>();
        private string _selectedPropName;

        /// <summary>
        /// Without a drawing view of that name the first referenced model is used. prevComponentPath
        /// is chosen again when the assembly holds it.
        /// </summary>
        public AssyChildPropViewModel(ISldWorks iSwApp, string childLinkDrawingView, string prevComponentPath)
        {
            _iSwApp = iSwApp;
            // OK stays disabled until both a component and a property are chosen. Cancel is always
            // enabled.
            OKCommand = new ViewModelCommand(ExecuteOK, x => SelectedComponentPath != null && SelectedPropName != null);
            CancelCommand = new ViewModelCommand(ExecuteCancel);

            // GetLinkedAssembly returns null unless the active document is a drawing whose
            // matching or fallback view shows an assembly. In that case the component and property
            // lists stay empty.
            ModelDoc2 swAssy = GetLinkedAssembly(iSwApp.ActiveDoc, childLinkDrawingView);
            if (swAssy != null)
            {
                _assyPath = swAssy.GetPathName();
                Configuration swConfig = swAssy.ConfigurationManager.ActiveConfiguration;
                // Only the active configuration's tree is walked, so the offered components are
                // those present in that configuration.
                AddComponents(swConfig.GetRootComponent());
            }
            // The order uses the file name only, but the keys keep full paths. For example,
            // C:\b\a.sldprt is listed before C:\a\b.sldprt, and two same-named files in different
            // folders both stay in the list.
            ComponentPaths = new ObservableCollection<string>(_components.Keys.OrderBy(x => Path.GetFileName(x)));
            // Going through the property setter also loads that component's property names.
            if (prevComponentPath != null && _components.ContainsKey(prevComponentPath))
            {
                SelectedComponentPath = prevComponentPath;
            }
        }

        public string SelectedComponentPath
        {
            get { return _selectedComponentPath; }
            set
            {
                _selectedComponentPath = value;
                OnPropertyChanged("SelectedComponentPath");
                // A null path yields an empty list. A non-null path must be a key of _components,
                // or the indexer throws KeyNotFoundException.
                PropNames = GetPropNames(value == null ? null : _components[value]);
            }
        }

        public ObservableCollection<string> PropNames
        {
            get { return _propNames; }
            set
            {
                _propNames = value;
                OnPropertyChanged("PropNames");
            }
        }

        public string SelectedPropName
        {
            get { return _selectedPropName; }
            set
            {
                _selectedPropName = value;
                OnPropertyChanged("SelectedPropName");
            }
        }

        /// <summary>
        /// Walks every view from GetFirstView. The first view with a referenced document becomes
        /// the fallback, and a view whose name matches drawingViewName wins at once. For example,
        /// with views A (part) and B (assembly) and the name "B", refModel is first A's part, then
        /// B's assembly, and the loop stops there.
        /// </summary>
        private static ModelDoc2 GetLinkedAssembly(ModelDoc2 swDwg, string drawingViewName)
        {
            if (!General.ActiveDocIsDwg(swDwg))
            {
                return null;
            }
            ModelDoc2 refModel = null;
            View swView = ((DrawingDoc)swDwg).GetFirstView();
            while (swView != null)
            {
                ModelDoc2 viewModel = swView.ReferencedDocument;
                if (viewModel != null)
                {
                    if (swView.Name == drawingViewName)
                    {
                        refModel = viewModel;
                        break;
                    }
                    // The ?? keeps only the first referenced model as the fallback; later
                    // unmatched views do not replace it.
                    refModel = refModel ?? viewModel;
                }
                swView = swView.GetNextView();
            }
            // A name that matches no view still yields the first referenced model, but only if
            // that model is an assembly.
            if (refModel == null || !General.ActiveDocIsAssy(refModel))
            {
                return null;
            }
            return refModel;
        }

        /// <summary>
        /// Every component file once, however deep; suppressed components have no document and
        /// are left out.
        /// </summary>
        private void AddComponents(Component2 swComp)
        {
            // GetChildren returns an object array whose items are cast to Component2. The
            // recursion goes as deep as the assembly nesting.
            foreach (Component2 childComp in (object[])swComp.GetChildren())
            {
                ModelDoc2 compDoc = childComp.GetModelDoc2();
                // The first instance of a file supplies its document; later instances of the same
                // path are not added again.
                if (compDoc != null && !_components.ContainsKey(childComp.GetPathName()))
                {
                    _components.Add(childComp.GetPathName(), compDoc);
                }
                // The walk recurses even into children skipped above, so parts under a subassembly
                // are collected from every instance. Any duplicates are then dropped by the key
                // check.
                AddComponents(childComp);
            }
        }

        private static ObservableCollection<string> GetPropNames(ModelDoc2 compDoc)
        {
            ObservableCollection<string> propNames = new ObservableCollection<string>();
            if (compDoc == null)
            {
                return propNames;
            }
            // The empty configuration name selects the document-level custom properties rather
            // than a configuration's. A null result from GetNames leaves the list empty.
            var names = compDoc.Extension.CustomPropertyManager[""].GetNames();
            if (names != null)
            {
                foreach (string name in names)
                {
                    propNames.Add(name);
                }
            }
            return propNames;
        }

        /// <summary>
        /// The link code names the component file and property, e.g.
        /// &lt;COMP:bolt.sldprt/PROP:Material&gt;; the drawing text is the property's value.
        /// </summary>
        public static LinkItem CreateChildPropLinkItem(string assyPath, string componentPath, string propName, string propValue)
        {
            // Only the file name of componentPath goes into DisplayText, while ComponentPath keeps
            // the full path. As a result, two same-named files show the same code but still point
            // at different files.
            return new LinkItem
            {
                AssyPath = assyPath,
                ComponentPath = componentPath,
                PropName = propName,
                DisplayText = LinkMethods.CHILD_ITEM_PREFIX + Path.GetFileName(componentPath) + LinkMethods.CHILD_ITEM_SEP + propName + LinkMethods.CHILD_ITEM_SUFFIX,
                DwgNoteText = propValue
            };
        }

        private void ExecuteOK(object obj)
        {
            // The value is read when OK is pressed, so DwgNoteText holds the property as it reads
            // at that moment.
            string propValue = General.GetAssyChildPropVal(_iSwApp, _assyPath, SelectedComponentPath, SelectedPropName);
            NewChildPropItem = CreateChildPropLinkItem(_assyPath, SelectedComponentPath, SelectedPropName, propValue);
            OnRequestClose(this, new EventArgs());
        }

        private void ExecuteCancel(object obj)
        {
            OnRequestClose(this, new EventArgs());
        }
    }
}
