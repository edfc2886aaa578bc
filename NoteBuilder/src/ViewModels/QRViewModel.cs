/*
 * A view model for the QR settings panel. It builds a QR payload from up to five dropdown slots
 * that share one field list, joins them with a chosen separator, and renders the result as JPEG
 * bytes with QRCoder so the view can preview it. It also edits each drawing template's QR
 * placement settings. The slot visibility and widths live on QRFields[0], and
 * SetSeparatorCharacters turns QRSeparator into the positional strings QRSeparatorPos0..5 that
 * GetQRString reads. When the field list is replaced or edited, selections are saved by item text
 * in _qrSelections by GetQRSelections and restored by SetQRSelections. Changes publish
 * uiDirtyEvent on the UI thread when an event aggregator was supplied.
 */
using Caliburn.Micro;
using DrawingNotesXML;
using Enums;
using NoteBuilder.EventModels;
using NoteBuilder.Models;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VersaNoteLicense;

namespace NoteBuilder.ViewModels
{
    /// <summary>
    /// Most setters raise OnPropertyChanged, and many also publish uiDirtyEvent through the
    /// optional aggregator. With no aggregator, every publish is skipped by the null-conditional
    /// call.
    /// </summary>
    public class QRViewModel : ViewModelBase, INotifyPropertyChanged
    {

        #region constructor

        /// <summary>
        /// versaNoteLicenseInfo must be non-null because UpdateLicenseInfo reads its members. The
        /// order of steps matters. QRFields is created inside LoadQRSettings before any separator
        /// or index setter reads it. _formLoaded stays false until the end, so the index and
        /// separator setters run during loading do not render the QR each time. A single GenerateQR
        /// call then produces the first preview.
        /// </summary>
        public QRViewModel(QRSettings qrSettings, BindableCollection<FieldItemModel> swCustomProps, BindableCollection<TemplateInsertionInfo> templateInsertionInfo, VersaNoteLicenseInfo versaNoteLicenseInfo, IWindowManager windowManager = null, IEventAggregator events = null)
        {
            if (events != null)
            {
                _events = events;
                _events.SubscribeOnUIThread(this);
            }

            _windowManager = windowManager;
            UpdateLicenseInfo(versaNoteLicenseInfo);

            TemplateList = templateInsertionInfo;

            // qrSettings is dereferenced for its separator before any null check, so it must be
            // non-null here.
            LoadQRSettings(qrSettings, swCustomProps);
            AddFieldCommand = new ViewModelCommand(ExecuteAddFieldCommand);
            RemoveFieldCommand = new ViewModelCommand(ExecuteRemoveFieldCommand);
            GenerateQRCommand = new ViewModelCommand(ExecuteGenerateQRCommand);
            EditListCommand = new ViewModelCommand(ExecuteEditListCommand);
            UpdateDwgTemplateCommand = new ViewModelCommand(ExecuteUpdateDwgTemplateCommand);
            NavigateTemplateCommand = new ViewModelCommand(ExecuteNavigateTemplateCommand);
            // Records the item text of each loaded selection, so a later SetQRSelections can
            // restore the slots after the field list changes.
            GetQRSelections();
            Image = GenerateQR();
            // From here on, each non-negative slot index change and each separator change
            // re-renders Image.
            _formLoaded = true;
        }

        #endregion constructor 

        #region private fields

        IEventAggregator _events;
        IWindowManager _windowManager;

        bool _formLoaded;
        /// <summary>
        /// Holds one item text per slot (five entries) and is created on first use. A slot whose
        /// index is -1 keeps whatever text was recorded earlier, because the array is never
        /// cleared.
        /// </summary>
        string[] _qrSelections;

        /// <summary>
        /// Width given to a slot when it is shown. HideLastField sets the width of a hidden slot
        /// back to 0.
        /// </summary>
        public const int QR_FIELD_WIDTH = 130;
        /// <summary>
        /// Offered as a separator choice. Inside GetQRString it is replaced by Environment.NewLine,
        /// so choosing it puts each value on its own line.
        /// </summary>
        public const string QR_NEW_LINE_CHAR = "⤶";
        /// <summary>
        /// GetQRString returns this text when composition produces an empty string.
        /// ExecuteUpdateDwgTemplateCommand compares against it to detect that no field was chosen.
        /// </summary>
        public const string QR_BLANK_TEXT = "Please select a field value from the dropdown";
        bool _enableEnterpriseFeatures;

        #endregion private fields

        #region public properties

        public string CoordTip { get; } = "Specify the coordinates of the bottom left coordinates of the QR code";
        public string AddToSheetTip { get; } =
@"QR placement on the drawing sheet allows the QR to be more easily positioned by the user
Select 'Sheet Format' to deter re-positioning of the QR code.";
        public string QRenableTip { get; set; } =
@"Enable to add QR codes to drawings associated with the correponding sheet format.
The QR code will only be added to the first sheet, and the sheet must be active to update the information.";
        /// <summary>
        /// Enterprise features are on for the Enterprise or MultiSeat tiers, or during an active
        /// trial. Every other case turns them off, so calling this again with new license info can
        /// also revoke them.
        /// </summary>
        public void UpdateLicenseInfo(VersaNoteLicenseInfo versaNoteLicenseInfo)
        {
            if((versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Enterprise ||
                versaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.MultiSeat ||
               versaNoteLicenseInfo.ActiveTrial))
            {
                EnableEnterpriseFeatures = true;
            }
            else
            {
                EnableEnterpriseFeatures = false;
            }
        }
        public ICommand AddFieldCommand { get; }
        public ICommand RemoveFieldCommand { get; }
        public ICommand GenerateQRCommand { get; }
        public ICommand EditListCommand { get; }
        public ICommand UpdateDwgTemplateCommand { get; }
        public ICommand NavigateTemplateCommand { get; }
        public bool EnableEnterpriseFeatures
        {
            get { return _enableEnterpriseFeatures; }
            set
            {
                _enableEnterpriseFeatures = value;
            }
        }
        /// <summary>
        /// Set by the TemplateList setter: Visible when the list is empty and Hidden otherwise.
        /// </summary>
        private Visibility _dwgTemplateHelpText;
        public Visibility DwgTemplateHelpText
        {
            get
            {
                return _dwgTemplateHelpText;
            }
            set
            {
                _dwgTemplateHelpText = value;
                OnPropertyChanged(nameof(DwgTemplateHelpText));
            }
        }
        /// <summary>
        /// Only element 0 is ever read or written in this class. It carries the shared field list
        /// and the visibility and width of all five slots.
        /// </summary>
        BindableCollection<IQRFieldModel> _qrFields;
        public BindableCollection<IQRFieldModel> QRFields
        {
            get
            {
                return _qrFields;
            }
            set
            {
                _qrFields = value;
            }
        }
        /// <summary>
        /// An index into QRFields[0].FieldList, where -1 means no selection. The setter re-renders
        /// only after loading and only for values of 0 or more, so resetting to -1 leaves the
        /// current Image in place. uiDirtyEvent is published on every set, including the sets made
        /// while loading.
        /// </summary>
        private int _qr1SelectedIndex = -1;
        public int QR1SelectedIndex
        {
            get
            {
                return _qr1SelectedIndex;
            }
            set
            {
                _qr1SelectedIndex = value;
                if (_formLoaded && _qr1SelectedIndex > -1)
                {
                    Image = GenerateQR();
                }
                OnPropertyChanged(nameof(QR1SelectedIndex));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        /// <summary>
        /// Same pattern as QR1SelectedIndex, for slot 2.
        /// </summary>
        private int _qr2SelectedIndex = -1;
        public int QR2SelectedIndex
        {
            get
            {
                return _qr2SelectedIndex;
            }
            set
            {
                _qr2SelectedIndex = value;
                if (_formLoaded && _qr2SelectedIndex > -1)
                {
                    Image = GenerateQR();
                }
                OnPropertyChanged(nameof(QR2SelectedIndex));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        /// <summary>
        /// Same pattern as QR1SelectedIndex, for slot 3.
        /// </summary>
        private int _qr3SelectedIndex = -1;
        public int QR3SelectedIndex
        {
            get
            {
                return _qr3SelectedIndex;
            }
            set
            {
                _qr3SelectedIndex = value;
                if (_formLoaded && _qr3SelectedIndex > -1)
                {
                    Image = GenerateQR();
                }
                OnPropertyChanged(nameof(QR3SelectedIndex));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }

        /// <summary>
        /// Same pattern as QR1SelectedIndex, for slot 4.
        /// </summary>
        private int _qr4SelectedIndex = -1;
        public int QR4SelectedIndex
        {
            get
            {
                return _qr4SelectedIndex;
            }
            set
            {
                _qr4SelectedIndex = value;
                if (_formLoaded && _qr4SelectedIndex > -1)
                {
                    Image = GenerateQR();
                }
                OnPropertyChanged(nameof(QR4SelectedIndex));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        /// <summary>
        /// Same pattern as QR1SelectedIndex, for slot 5.
        /// </summary>
        private int _qr5SelectedIndex = -1;
        public int QR5SelectedIndex
        {
            get
            {
                return _qr5SelectedIndex;
            }
            set
            {
                _qr5SelectedIndex = value;
                if (_formLoaded && _qr5SelectedIndex > -1)
                {
                    Image = GenerateQR();
                }
                OnPropertyChanged(nameof(QR5SelectedIndex));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        private bool _enableAddFieldButton;
        public bool EnableAddFieldButton
        {
            get
            {
                return _enableAddFieldButton;
            }
            set
            {
                _enableAddFieldButton = value;
                OnPropertyChanged(nameof(EnableAddFieldButton));
            }
        }
        private bool _enableRemoveFieldButton;
        public bool EnableRemoveFieldButton
        {
            get
            {
                return _enableRemoveFieldButton;
            }
            set
            {
                _enableRemoveFieldButton = value;
                OnPropertyChanged(nameof(EnableRemoveFieldButton));
            }
        }
        /// <summary>
        /// Starts Hidden, and nothing in this class changes it.
        /// </summary>
        private Visibility _qrVis = Visibility.Hidden;
        public Visibility QRVis
        {
            get
            {
                return _qrVis;
            }
            set
            {
                _qrVis = value;
                OnPropertyChanged(nameof(QRVis));
            }
        }
        /// <summary>
        /// SetSeparatorCharacters must run before GenerateQR, because GetQRString reads the
        /// positional strings it computes. When set during LoadQRSettings, only the positions are
        /// recomputed and no image is rendered.
        /// </summary>
        private string _qrSeparator;
        public string QRSeparator
        {
            get
            {
                return _qrSeparator;
            }
            set
            {
                _qrSeparator = value;
                SetSeparatorCharacters();
                if (_formLoaded)
                {
                    Image = GenerateQR();
                }

                OnPropertyChanged(nameof(QRSeparator));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        /// <summary>
        /// Pos0 is written before slot 1's value, PosN (1–4) before slot N+1's value, and Pos5
        /// after slot 5's value. For example, "[ ]" with three filled slots gives "[A][B][C]".
        /// </summary>
        private string _qrSeparatorPos0;
        public string QRSeparatorPos0
        {
            get
            {
                return _qrSeparatorPos0;
            }
            set
            {
                _qrSeparatorPos0 = value;
                OnPropertyChanged(nameof(QRSeparatorPos0));
            }
        }
        private string _qrSeparatorPos1;
        public string QRSeparatorPos1
        {
            get
            {
                return _qrSeparatorPos1;
            }
            set
            {
                _qrSeparatorPos1 = value;
                OnPropertyChanged(nameof(QRSeparatorPos1));
            }
        }
        private string _qrSeparatorPos2;
        public string QRSeparatorPos2
        {
            get
            {
                return _qrSeparatorPos2;
            }
            set
            {
                _qrSeparatorPos2 = value;
                OnPropertyChanged(nameof(QRSeparatorPos2));
            }
        }
        private string _qrSeparatorPos3;
        public string QRSeparatorPos3
        {
            get
            {
                return _qrSeparatorPos3;
            }
            set
            {
                _qrSeparatorPos3 = value;
                OnPropertyChanged(nameof(QRSeparatorPos3));
            }
        }
        private string _qrSeparatorPos4;
        public string QRSeparatorPos4
        {
            get
            {
                return _qrSeparatorPos4;
            }
            set
            {
                _qrSeparatorPos4 = value;
                OnPropertyChanged(nameof(QRSeparatorPos4));
            }
        }
        private string _qrSeparatorPos5;
        public string QRSeparatorPos5
        {
            get
            {
                return _qrSeparatorPos5;
            }
            set
            {
                _qrSeparatorPos5 = value;
                OnPropertyChanged(nameof(QRSeparatorPos5));
            }
        }
        /// <summary>
        /// Filled in LoadQRSettings with six choices: the new-line character, two single characters
        /// and three bracket pairs.
        /// </summary>
        private BindableCollection<string> _separatorList;
        public BindableCollection<string> SeparatorList
        {
            get
            {
                return _separatorList;
            }
            set
            {
                _separatorList = value;
            }
        }
        /// <summary>
        /// Assigning through the setter updates DwgTemplateHelpText. The initial empty collection
        /// here bypasses the setter, so the help text is set only once a list is assigned.
        /// </summary>
        BindableCollection<TemplateInsertionInfo> _templateList = new BindableCollection<TemplateInsertionInfo>();
        public BindableCollection<TemplateInsertionInfo> TemplateList
        {
            get
            {
                return _templateList;
            }
            set
            {
                _templateList = value;
                if (_templateList.Count > 0)
                {
                    DwgTemplateHelpText = Visibility.Hidden;
                }
                else
                {
                    DwgTemplateHelpText = Visibility.Visible;
                }
                OnPropertyChanged(nameof(TemplateList));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        /// <summary>
        /// A non-null template copies its stored QR settings into the editing properties and
        /// enables the insertion options. Each of those setters publishes uiDirtyEvent. A null
        /// value leaves the current editing values unchanged.
        /// </summary>
        TemplateInsertionInfo _selectedDwgTemplate;
        public TemplateInsertionInfo SelectedDwgTemplate
        {
            get { return _selectedDwgTemplate; }
            set
            {
                _selectedDwgTemplate = value;

                if (SelectedDwgTemplate != null)
                {
                    InsertionOptionsEnabled = true;
                    QREnabled = SelectedDwgTemplate.QREnabled;
                    QRxCoord = SelectedDwgTemplate.QRxCoord;
                    QRyCoord = SelectedDwgTemplate.QRyCoord;
                    QRSize = SelectedDwgTemplate.QRSize;
                    // AddQRToSheet is always the inverse of AddQRToSheetFormat, so exactly one of
                    // the two placement options is selected.
                    AddQRToSheet = !SelectedDwgTemplate.AddQRToSheetFormat;
                    AddQRToSheetFormat = SelectedDwgTemplate.AddQRToSheetFormat;
                    DwgTemplatePath = SelectedDwgTemplate.TemplatePath;
                }
                OnPropertyChanged(nameof(SelectedDwgTemplate));
            }
        }
        /// <summary>
        /// The position in TemplateList that ExecuteUpdateDwgTemplateCommand writes back to; -1
        /// means nothing is selected. It is reset to -1 after each successful update.
        /// </summary>
        private int _selectedTemplateIndex = -1;
        public int SelectedTemplateIndex
        {
            get
            {
                return _selectedTemplateIndex;
            }
            set
            {
                _selectedTemplateIndex = value;
                OnPropertyChanged(nameof(SelectedTemplateIndex));
            }
        }
        private string _dwgTemplatePath;
        public string DwgTemplatePath
        {
            get
            {
                return _dwgTemplatePath;
            }
            set
            {
                _dwgTemplatePath = value;
                OnPropertyChanged(nameof(DwgTemplatePath));
            }
        }
        private bool _insertionOptionsEnabled = false;
        public bool InsertionOptionsEnabled
        {
            get { return _insertionOptionsEnabled; }
            set
            {
                _insertionOptionsEnabled = value;
                OnPropertyChanged(nameof(InsertionOptionsEnabled));
            }
        }
        private bool _qrEnabled;
        public bool QREnabled
        {
            get { return _qrEnabled; }
            set
            {
                _qrEnabled = value;
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
                OnPropertyChanged(nameof(QREnabled));
            }
        }
        /// <summary>
        /// Null after ClearAndDisableInsertOptions; otherwise copied from the selected template.
        /// </summary>
        private double? _qrxCoord;
        public double? QRxCoord
        {
            get { return _qrxCoord; }
            set
            {
                _qrxCoord = value;
                OnPropertyChanged(nameof(QRxCoord));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        private double? _qryCoord;
        public double? QRyCoord
        {
            get { return _qryCoord; }
            set
            {
                _qryCoord = value;
                OnPropertyChanged(nameof(QRyCoord));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        /// <summary>
        /// Starts at 0. ClearAndDisableInsertOptions later sets it to null rather than back to this
        /// value.
        /// </summary>
        const double DEFAULT_QR_SIZE = 0;
        private double? _qrSize = DEFAULT_QR_SIZE;
        public double? QRSize
        {
            get { return _qrSize; }
            set
            {
                _qrSize = value;

                OnPropertyChanged(nameof(QRSize));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        private bool _addQRToSheet;
        public bool AddQRToSheet
        {
            get { return _addQRToSheet; }
            set
            {
                _addQRToSheet = value;
                OnPropertyChanged(nameof(AddQRToSheet));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        private bool _addQRToSheetFormat;
        public bool AddQRToSheetFormat
        {
            get { return _addQRToSheetFormat; }
            set
            {
                _addQRToSheetFormat = value;
                OnPropertyChanged(nameof(AddQRToSheetFormat));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }
        /// <summary>
        /// JPEG bytes produced by GenerateQR. Replacing the array raises the change notification so
        /// the preview can rebind.
        /// </summary>
        byte[] _image;
        public byte[] Image
        {
            get { return _image; }
            set
            {
                _image = value;
                OnPropertyChanged(nameof(Image));
            }
        }
        /// <summary>
        /// The setter points every QR field model at the new collection but does not remap the slot
        /// indexes. UpdateQRProperties, by contrast, saves and restores the selections by text
        /// around the swap.
        /// </summary>
        BindableCollection<FieldItemModel> _swCustomProps = new BindableCollection<FieldItemModel>();
        public BindableCollection<FieldItemModel> SWCustomProps
        {
            get { return _swCustomProps; }
            set
            {
                _swCustomProps = value;
                if (_swCustomProps != null)
                {
                    foreach (IQRFieldModel field in QRFields)
                    {
                        field.FieldList = _swCustomProps;
                    }
                }
                OnPropertyChanged(nameof(SWCustomProps));
            }
        }
        #endregion public properties


        #region command methods

        /// <summary>
        /// Reveals the next hidden slot.
        /// </summary>
        public void ExecuteAddFieldCommand(object obj)
        {
            ShowNextField();
        }
        /// <summary>
        /// Hides the highest visible slot.
        /// </summary>
        public void ExecuteRemoveFieldCommand(object obj)
        {
            HideLastField();
        }
        /// <summary>
        /// Re-renders the preview from the current selections and separators.
        /// </summary>
        public void ExecuteGenerateQRCommand(object obj)
        {
            Image = GenerateQR();
        }
        /// <summary>
        /// The selections are saved by text before the dialog and restored after it. Each slot
        /// therefore follows its item by text even if the list's order changes in the editor. Text
        /// that is no longer found leaves that slot's index as it was.
        /// </summary>
        public async void ExecuteEditListCommand(object obj)
        {
            GetQRSelections();
            IFieldModel fieldModel = new QRFieldModel();
            fieldModel.FieldList = QRFields[0].FieldList;

            await _windowManager.ShowDialogAsync(new FieldEditorViewModel(fieldModel, null, CharacterCasing.Normal, FieldEditorMode_e.QR, _events, _windowManager));
            // Published only after the dialog closes, because the await above suspends this method
            // until then.
            _events?.PublishOnUIThreadAsync(new AddModifyPropsEvent(AddModifyPropsEvent.SourceModel_e.QR));
            _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            SetQRSelections();
        }
        /// <summary>
        /// Writes the editing values back to the template at SelectedTemplateIndex. Nothing happens
        /// when no template is selected. When QR is enabled but the composed payload is still the
        /// blank text, a message event is published and the template is left untouched.
        /// </summary>
        public void ExecuteUpdateDwgTemplateCommand(object obj)
        {
            if (SelectedTemplateIndex > -1)
            {

                if (QREnabled && GetQRString() == QR_BLANK_TEXT)
                {
                    _events?.PublishOnUIThreadAsync(new SettingsAddDwgTemplateEvent("You must select at least one QR field value to enable QR codes"));
                    return;
                }
                // The copy must happen before ClearAndDisableInsertOptions, because these lines
                // read the same properties that it resets.
                TemplateList[SelectedTemplateIndex].TemplatePath = DwgTemplatePath;
                TemplateList[SelectedTemplateIndex].QREnabled = QREnabled;
                TemplateList[SelectedTemplateIndex].QRxCoord = QRxCoord;
                TemplateList[SelectedTemplateIndex].QRyCoord = QRyCoord;
                TemplateList[SelectedTemplateIndex].QRSize = QRSize;
                TemplateList[SelectedTemplateIndex].AddQRToSheetFormat = AddQRToSheetFormat;

                ClearAndDisableInsertOptions();
                SelectedTemplateIndex = -1;

                // Refresh makes bound views redraw the edited row, since only the item's members
                // changed and not the collection itself.
                TemplateList.Refresh();
                _events?.PublishOnUIThreadAsync(new QRUpdateTemplateEvent(true));
                _events?.PublishOnUIThreadAsync(new uiDirtyEvent());
            }
        }


        /// <summary>
        /// Publishes the navigation request; any handling is left to a subscriber.
        /// </summary>
        private void ExecuteNavigateTemplateCommand(object obj)
        {
            _events?.PublishOnUIThreadAsync(new NavigateTemplateEvent());
        }
        #endregion command methods

        #region methods
        /// <summary>
        /// Resets every insertion field to empty, null or false and disables the inputs. Several of
        /// these setters publish uiDirtyEvent.
        /// </summary>
        public void ClearAndDisableInsertOptions()
        {
            DwgTemplatePath = "";
            QREnabled = false;
            QRSize = null;
            QRxCoord = null;
            QRyCoord = null;

            AddQRToSheet = false;
            AddQRToSheetFormat = false;
            InsertionOptionsEnabled = false;
        }
        /// <summary>
        /// Builds the single field model, then sets the separator, the separator choices and the
        /// saved slot selections. Each saved selection is matched by item text through
        /// GetFieldIndex, so text that is not in the list leaves that slot at -1. Slots 2–5 are
        /// made visible only as far as the saved array reaches.
        /// </summary>
        private void LoadQRSettings(QRSettings qrSettings, BindableCollection<FieldItemModel> swCustomProps)
        {
            QRFieldModel fieldModel = new QRFieldModel();
            fieldModel.FieldList = HelperMethods.ReturnSystemProperties();
            BindableCollection<IQRFieldModel> qrFields = new BindableCollection<IQRFieldModel>();
            qrFields.Add(fieldModel);
            // QRFields must be assigned before QRSeparator, because the separator setter calls
            // SetSeparatorCharacters, which reads QRFields[0].
            QRFields = qrFields;

            if (swCustomProps != null)
            {
                // Custom properties are appended after the system properties, so the system
                // entries keep the lowest indexes.
                fieldModel.FieldList.AddRange(swCustomProps);
            }

            QRSeparator = qrSettings.QRSeparator;

            // A saved separator of null falls back to the new-line choice.
            if (QRSeparator == null)
            {
                QRSeparator = QR_NEW_LINE_CHAR;
            }

            BindableCollection<string> separatorList = new BindableCollection<string>();
            separatorList.Add(QR_NEW_LINE_CHAR);
            separatorList.Add("_");
            separatorList.Add(",");
            separatorList.Add("{ }");
            separatorList.Add("[ ]");
            separatorList.Add("< >");
            SeparatorList = separatorList;
            EnableAddFieldButton = true;

            if (qrSettings != null && qrSettings.QRFieldSelection != null)
            {
                // Element 0 is read without a length check, so a non-null selection array is
                // expected to hold at least one entry.
                QR1SelectedIndex = GetFieldIndex(QRFields[0].FieldList, qrSettings.QRFieldSelection[0].FieldValue);
                QRFields[0].QRField1Width = QR_FIELD_WIDTH;
                if (qrSettings.QRFieldSelection.Length >= 2)
                {
                    QR2SelectedIndex = GetFieldIndex(QRFields[0].FieldList, qrSettings.QRFieldSelection[1].FieldValue);

                    QRFields[0].QRField2Vis = Visibility.Visible;
                    QRFields[0].QRField2Width = QR_FIELD_WIDTH;
                    // The remove button becomes usable once a second slot exists, matching
                    // ShowNextField.
                    EnableRemoveFieldButton = true;
                }

                if (qrSettings.QRFieldSelection.Length >= 3)
                {
                    QR3SelectedIndex = GetFieldIndex(QRFields[0].FieldList, qrSettings.QRFieldSelection[2].FieldValue);
                    QRFields[0].QRField3Vis = Visibility.Visible;
                    QRFields[0].QRField3Width = QR_FIELD_WIDTH;
                }

                if (qrSettings.QRFieldSelection.Length >= 4)
                {
                    QR4SelectedIndex = GetFieldIndex(QRFields[0].FieldList, qrSettings.QRFieldSelection[3].FieldValue);
                    QRFields[0].QRField4Vis = Visibility.Visible;
                    QRFields[0].QRField4Width = QR_FIELD_WIDTH;
                }

                if (qrSettings.QRFieldSelection.Length >= 5)
                {
                    QR5SelectedIndex = GetFieldIndex(QRFields[0].FieldList, qrSettings.QRFieldSelection[4].FieldValue);
                    QRFields[0].QRField5Vis = Visibility.Visible;
                    QRFields[0].QRField5Width = QR_FIELD_WIDTH;
                    // All five slots are showing, so no more can be added.
                    EnableAddFieldButton = false;
                }
                // Recomputed here because the separator setter above ran while only slot 1 was
                // visible.
                SetSeparatorCharacters();
            }
        }
        /// <summary>
        /// Checks from slot 4 downward and reveals the slot after the highest visible one, which
        /// assumes slots are always revealed in order. For example, with slots 1–3 visible, slot 4
        /// is shown. Revealing slot 2 enables removal and revealing slot 5 disables adding.
        /// </summary>
        private void ShowNextField()
        {

            if (QRFields[0].QRField4Vis == Visibility.Visible)
            {
                QRFields[0].QRField5Vis = Visibility.Visible;
                QRFields[0].QRField5Width = QR_FIELD_WIDTH;
                EnableAddFieldButton = false;
            }
            else if (QRFields[0].QRField3Vis == Visibility.Visible)
            {
                QRFields[0].QRField4Vis = Visibility.Visible;
                QRFields[0].QRField4Width = QR_FIELD_WIDTH;
            }
            else if (QRFields[0].QRField2Vis == Visibility.Visible)
            {
                QRFields[0].QRField3Vis = Visibility.Visible;
                QRFields[0].QRField3Width = QR_FIELD_WIDTH;
            }
            else
            {
                QRFields[0].QRField2Vis = Visibility.Visible;
                QRFields[0].QRField2Width = QR_FIELD_WIDTH;
                EnableRemoveFieldButton = true;
            }
            // Slot 1 always keeps the standard width, whichever slot was revealed.
            QRFields[0].QRField1Width = QR_FIELD_WIDTH;
            // The new visible slot changes where separators belong.
            SetSeparatorCharacters();
        }
        /// <summary>
        /// Hides the highest visible slot, clears its index to -1 and sets its width to 0. Slot 1
        /// is never hidden, and the add button is always re-enabled.
        /// </summary>
        private void HideLastField()
        {
            EnableAddFieldButton = true;
            if (QRFields[0].QRField5Vis == Visibility.Visible)
            {
                QRFields[0].QRField5Vis = Visibility.Hidden;
                QR5SelectedIndex = -1;
                QRFields[0].QRField5Width = 0;
            }
            else if (QRFields[0].QRField4Vis == Visibility.Visible)
            {
                QRFields[0].QRField4Vis = Visibility.Hidden;
                QR4SelectedIndex = -1;
                QRFields[0].QRField4Width = 0;
            }
            else if (QRFields[0].QRField3Vis == Visibility.Visible)
            {
                QRFields[0].QRField3Vis = Visibility.Hidden;
                QR3SelectedIndex = -1;
                QRFields[0].QRField3Width = 0;
            }
            else if (QRFields[0].QRField2Vis == Visibility.Visible)
            {
                QRFields[0].QRField2Vis = Visibility.Hidden;
                QR2SelectedIndex = -1;
                QRFields[0].QRField2Width = 0;
                // With only slot 1 left, there is nothing more to remove.
                EnableRemoveFieldButton = false;
            }
            SetSeparatorCharacters();
        }
        /// <summary>
        /// Each slot contributes its separator position plus its item text when it has a valid
        /// index. Slots 2–5 add just the separator position when unselected. Slot 1 adds Pos0 only
        /// together with a value, and Pos5 is appended only after slot 5's value.
        /// </summary>
        private string GetQRString()
        {
            string qrString = "";
            if (QR1SelectedIndex > -1 && QRFields[0].FieldList.Count > QR1SelectedIndex)
            {
                qrString += QRSeparatorPos0 + QRFields[0].FieldList[QR1SelectedIndex].ItemText;
            }
            if (QR2SelectedIndex > -1 && QRFields[0].FieldList.Count > QR2SelectedIndex)
            {
                qrString += QRSeparatorPos1 + QRFields[0].FieldList[QR2SelectedIndex].ItemText;
            }
            else
            {
                qrString += QRSeparatorPos1;
            }
            if (QR3SelectedIndex > -1 && QRFields[0].FieldList.Count > QR3SelectedIndex)
            {
                qrString += QRSeparatorPos2 + QRFields[0].FieldList[QR3SelectedIndex].ItemText;
            }
            else
            {
                qrString += QRSeparatorPos2;
            }
            if (QR4SelectedIndex > -1 && QRFields[0].FieldList.Count > QR4SelectedIndex)
            {
                qrString += QRSeparatorPos3 + QRFields[0].FieldList[QR4SelectedIndex].ItemText;
            }
            else
            {
                qrString += QRSeparatorPos3;
            }
            if (QR5SelectedIndex > -1 && QRFields[0].FieldList.Count > QR5SelectedIndex)
            {
                qrString += QRSeparatorPos4 + QRFields[0].FieldList[QR5SelectedIndex].ItemText + QRSeparatorPos5;
            }
            else
            {
                qrString += QRSeparatorPos4;
            }

            //Replace with sample text
            qrString = qrString.Replace("SW-Author(Author)", "Author: Bruce Wayne");
            // Only the listed placeholder texts are substituted. Any other item text, such as a
            // custom property name, appears in the preview as it is.
            qrString = qrString.Replace("SW-Comments(Comments)", "New Batarang concept design");
            qrString = qrString.Replace("SW-Created Date(Created Date)", "1939-02-19");
            qrString = qrString.Replace("SW-Keywords(Keywords)", "Gotham, Dark Knight");
            qrString = qrString.Replace("SW-Last Saved By(Last Saved By)", "Alfred Pennyworth");
            qrString = qrString.Replace("SW-Last Saved Date(Last Saved Date)", "1979-02-19");
            qrString = qrString.Replace("SW-Subject(Subject)", "Batarang Handle Drawing");
            qrString = qrString.Replace("SW-Title(Title)", "Batarang Handle");
            qrString = qrString.Replace("SW-File Name(File Name)", "Batarang_Handle.slddwg");
            qrString = qrString.Replace("SW-Folder Name(Folder Name)", "C:\\BatVault\\Weapons");
            qrString = qrString.Replace("SW-Total Sheets(Total Sheets)", "Sheet Count: 1");

            // This runs after all concatenation, so every new-line separator becomes a real line
            // break in the encoded text.
            qrString = qrString.Replace(QR_NEW_LINE_CHAR, Environment.NewLine);

            // An empty payload is swapped for the prompt, so the generator always receives text
            // and the update command can spot the case.
            if (qrString == "")
            {
                qrString = QR_BLANK_TEXT;
            }

            return qrString;
        }
        /// <summary>
        /// Encodes GetQRString at error-correction level Q, which lets roughly a quarter of the
        /// code be recovered if damaged. GetGraphic(4) draws four pixels per module, and the bitmap
        /// is saved into a memory stream to return JPEG bytes.
        /// </summary>
        public byte[] GenerateQR()
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(GetQRString(), QRCodeGenerator.ECCLevel.Q);

            QRCode qrCode = new QRCode(qrCodeData);
            var qrImage = qrCode.GetGraphic(4);

            byte[] image = null;
            using (MemoryStream ms = new MemoryStream())
            {
                qrImage.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                image = ms.ToArray();
            }
            return image;
        }
        /// <summary>
        /// Has two modes. A single-character separator acts as a delimiter between present slots,
        /// with nothing before the first value. A longer separator uses its first and last
        /// characters to wrap each value. In both modes the chain stops at the first absent slot
        /// and empties the trailing positions, so GetQRString adds nothing after the last value.
        /// </summary>
        private void SetSeparatorCharacters()
        {
            if (QRSeparator != null)
            {
                if (QRSeparator.Length == 1)
                {
                    // Single-character example: "_" with slots 1–3 visible gives Pos0 "", Pos1
                    // "_", Pos2 "_", and Pos3 and Pos4 "", so values A, B and C compose to
                    // "A_B_C".
                    QRSeparatorPos0 = "";
                    QRSeparatorPos1 = QRSeparator;

                    if (QRFields[0].QRField2Vis == Visibility.Visible)
                    {
                        QRSeparatorPos2 = QRSeparator;
                    }
                    else
                    {
                        // With only slot 1 present, no delimiter is written at all.
                        QRSeparatorPos1 = "";
                        QRSeparatorPos2 = "";
                        return;
                    }
                    if (QRFields[0].QRField3Vis == Visibility.Visible)
                    {
                        QRSeparatorPos3 = QRSeparator;
                    }
                    else
                    {
                        QRSeparatorPos2 = "";
                        QRSeparatorPos3 = "";
                        return;
                    }
                    if (QRFields[0].QRField4Vis == Visibility.Visible)
                    {
                        QRSeparatorPos4 = QRSeparator;
                    }
                    else
                    {
                        QRSeparatorPos3 = "";
                        QRSeparatorPos4 = "";
                        return;
                    }
                    if (QRFields[0].QRField5Vis == Visibility.Visible)
                    {
                        QRSeparatorPos5 = "";
                        return;
                    }
                    else
                    {
                        QRSeparatorPos4 = "";
                        QRSeparatorPos5 = "";
                        return;
                    }
                }
                else
                {
                    // Example: "{ }" gives firstChar "{", lastChar "}" and midChar "}{", which
                    // closes one value and opens the next.
                    string firstChar = QRSeparator.Substring(0, 1);
                    string lastChar = QRSeparator.Substring(QRSeparator.Length - 1, 1);
                    // lastChar/firstChar
                    string midChar = lastChar + firstChar;
                    QRSeparatorPos0 = firstChar;

                    // Here a slot counts as present when it is visible, or when it has a selection
                    // whose text is not empty, even if hidden.
                    if (QRFields[0].QRField2Vis == Visibility.Visible || (QR2SelectedIndex > -1 && QRFields[0].FieldList[QR2SelectedIndex].ItemText != ""))
                    {
                        QRSeparatorPos1 = midChar;
                        QRSeparatorPos2 = lastChar;
                    }
                    else
                    {
                        // A lone lastChar closes slot 1's value when no slot 2 follows, giving
                        // "{A}".
                        QRSeparatorPos1 = lastChar;
                        QRSeparatorPos2 = "";
                        return;
                    }
                    if (QRFields[0].QRField3Vis == Visibility.Visible || (QR3SelectedIndex > -1 && QRFields[0].FieldList[QR3SelectedIndex].ItemText != ""))
                    {
                        QRSeparatorPos2 = midChar;
                        QRSeparatorPos3 = lastChar;
                    }
                    else
                    {
                        QRSeparatorPos2 = lastChar;
                        QRSeparatorPos3 = "";
                        return;
                    }
                    if (QRFields[0].QRField4Vis == Visibility.Visible || (QR4SelectedIndex > -1 && QRFields[0].FieldList[QR4SelectedIndex].ItemText != ""))
                    {
                        QRSeparatorPos3 = midChar;
                        QRSeparatorPos4 = lastChar;
                    }
                    else
                    {
                        QRSeparatorPos3 = lastChar;
                        QRSeparatorPos4 = "";
                        return;
                    }
                    if (QRFields[0].QRField5Vis == Visibility.Visible || (QR5SelectedIndex > -1 && QRFields[0].FieldList[QR5SelectedIndex].ItemText != ""))
                    {
                        QRSeparatorPos4 = midChar;
                        QRSeparatorPos5 = lastChar;
                    }
                    else
                    {
                        QRSeparatorPos4 = lastChar;
                        QRSeparatorPos5 = "";
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the list on each field model while keeping the chosen items. Selections are
        /// saved by text, the list is swapped, then the indexes are looked up again. A null
        /// argument keeps the current list but still reruns the restore.
        /// </summary>
        public void UpdateQRProperties(BindableCollection<FieldItemModel> swCustomProps)
        {
            GetQRSelections();

            if (swCustomProps != null)
            {
                foreach (IQRFieldModel field in QRFields)
                {
                    field.FieldList = swCustomProps;
                }
            }

            SetQRSelections();
        }
        /// <summary>
        /// Every index of 0 or more must be in range for QRFields[0].FieldList, because it is read
        /// without a bounds check.
        /// </summary>
        public void GetQRSelections()
        {
            if (_qrSelections == null)
            {
                _qrSelections = new string[5];
            }

            if (QR1SelectedIndex > -1)
            {
                _qrSelections[0] = QRFields[0].FieldList[QR1SelectedIndex].ItemText;
            }
            if (QR2SelectedIndex > -1)
            {
                _qrSelections[1] = QRFields[0].FieldList[QR2SelectedIndex].ItemText;
            }
            if (QR3SelectedIndex > -1)
            {
                _qrSelections[2] = QRFields[0].FieldList[QR3SelectedIndex].ItemText;
            }
            if (QR4SelectedIndex > -1)
            {
                _qrSelections[3] = QRFields[0].FieldList[QR4SelectedIndex].ItemText;
            }
            if (QR5SelectedIndex > -1)
            {
                _qrSelections[4] = QRFields[0].FieldList[QR5SelectedIndex].ItemText;
            }
        }
        /// <summary>
        /// GetQRSelections must have run first, because _qrSelections is read without a null check.
        /// Each slot takes the first item whose text matches, so duplicates resolve to the earliest
        /// entry. Unmatched slots keep their current index. After loading, each match re-renders
        /// Image through the index setter.
        /// </summary>
        public void SetQRSelections()
        {
            int i = 0;
            foreach (FieldItemModel field in QRFields[0].FieldList)
            {
                if (field.ItemText == _qrSelections[0])
                {
                    QR1SelectedIndex = i;
                    break;
                }
                i += 1;
            }
            i = 0;
            foreach (FieldItemModel field in QRFields[0].FieldList)
            {
                if (field.ItemText == _qrSelections[1])
                {
                    QR2SelectedIndex = i;
                    break;
                }
                i += 1;
            }
            i = 0;
            foreach (FieldItemModel field in QRFields[0].FieldList)
            {
                if (field.ItemText == _qrSelections[2])
                {
                    QR3SelectedIndex = i;
                    break;
                }
                i += 1;
            }
            i = 0;
            foreach (FieldItemModel field in QRFields[0].FieldList)
            {
                if (field.ItemText == _qrSelections[3])
                {
                    QR4SelectedIndex = i;
                    break;
                }
                i += 1;
            }
            i = 0;
            foreach (FieldItemModel field in QRFields[0].FieldList)
            {
                if (field.ItemText == _qrSelections[4])
                {
                    QR5SelectedIndex = i;
                    break;
                }
                i += 1;
            }
        }

        /// <summary>
        /// Returns the position of the first item whose ItemText equals itemText, or -1 when none
        /// matches or the list is empty.
        /// </summary>
        private int GetFieldIndex(BindableCollection<FieldItemModel> propertyList, string itemText)
        {
            int i = 0;
            foreach (FieldItemModel prop in propertyList)
            {
                if (prop.ItemText == itemText)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }
        #endregion
    }
}
