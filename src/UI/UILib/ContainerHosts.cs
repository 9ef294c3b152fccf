/*
 * Panels of the editor's part tab and their helpers. The part list reads the selected category and
 * subcategory from MainViewController and finds the matching property on the left saber. It writes
 * the chosen part into that property, makes a preview object under the tools view and hands the
 * part to the material editor. The trail panel edits one saber's trail values through bound
 * properties and rebuilds its preview on each change; it is also the trail's material source. The
 * folder browser walks down directories and reports the folder last entered when it closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using HMUI;
using SaberFactory.Saber;
using SaberFactory.Saber.Parts;
using SaberFactory.UI.Interfaces;
using SaberFactory.UI.ViewControllers;
using TMPro;
using UnityEngine;

namespace SaberFactory.UI.UILib
{
    /// <summary>
    /// The part list of the selected category and subcategory, or the custom sabers. The chosen part
    /// goes into the left saber's slot, into the preview and into the material editor.
    /// </summary>
    internal class PartSelectionContainerHost : MonoBehaviour, IContainerHost
    {
        [UIObject("PartSelectionContainer")]
        private GameObject _container;

        [UIComponent("PartList")]
        private CustomCellListTableData _partList;

        /// <summary>
        /// Rows for the BSML list. Row 0 always holds a null part, so choosing it clears the slot.
        /// </summary>
        [UIValue("parts")]
        private List<object> _parts = new List<object>();

        /// <summary>
        /// Whether the rows are custom sabers; decides which saber field a selection writes.
        /// </summary>
        private bool _showsCustomSabers;
        private GameObject _partPreview;
        /// <summary>
        /// Kept so that a preview made later starts shown or hidden as last asked.
        /// </summary>
        private bool _partPreviewVisible = true;

        /// <summary>
        /// Null after the empty row is chosen.
        /// </summary>
        public PartsInternal.Part SelectedPart { get; private set; }

        public bool IsVisible
        {
            set => _container.SetActive(value);
        }

        public bool PartPreviewVisible
        {
            set
            {
                _partPreviewVisible = value;
                if (_partPreview)
                    _partPreview.SetActive(value);
            }
        }

        /// <summary>
        /// Found by reflection from the current selections: the first property from PartNames whose
        /// name starts with the category's name. E.g. Emitter picks the first one beginning
        /// "Emitter". First throws when none does.
        /// </summary>
        private PropertyInfo Slot => Plugin.SaberSet.LeftSaber.PartNames(MainViewController.SelectedSubCategory)
            .First(p => p.Name.StartsWith(MainViewController.SelectedCategory.ToString()));

        /// <summary>
        /// With selectCurrent, the row of the part in the saber's slot is chosen again.
        /// </summary>
        public void Refresh(bool selectCurrent)
        {
            _showsCustomSabers = false;
            // The slot's current value is passed on, so ShowParts can pick the row holding that
            // same part object.
            ShowParts(SaberPool.GetParts(MainViewController.SelectedCategory, MainViewController.SelectedSubCategory), Slot.GetValue(Plugin.SaberSet.LeftSaber), selectCurrent);
        }

        public void ShowCustomSabers()
        {
            _showsCustomSabers = true;
            // The custom saber list always reselects the saber's current one.
            ShowParts(SaberPool.CustomSabers, Plugin.SaberSet.LeftSaber.CustomSaber, true);
        }

        public void DestroyPartPreview()
        {
            Destroy(_partPreview);
        }

        private void ShowParts(IEnumerable<SaberPart> parts, object currentPart, bool selectCurrent)
        {
            // The list is rebuilt on each call, so rows from the other mode never remain.
            _parts.Clear();
            _parts.Add(new UISaberPartObject(null));
            _parts.AddRange(parts.Select(p => new UISaberPartObject(p)));
            _partList.tableView.ReloadData();
            if (selectCurrent)
                _partList.tableView.SelectCellWithIdx(_parts.FindIndex(p => ((UISaberPartObject)p).Part == currentPart), true);
        }

        [UIAction("PartSelected")]
        private void PartSelected(TableView _, UISaberPartObject row)
        {
            // In custom saber mode the row goes into the saber's CustomSaber field; the cast also
            // passes the null row.
            if (_showsCustomSabers)
                Plugin.SaberSet.LeftSaber.CustomSaber = (CustomSaberPart)row.Part;
            else
                Slot.SetValue(Plugin.SaberSet.LeftSaber, row.Part);
            SelectedPart = row.Part;
            // The old preview goes first, so at most one part preview exists; after the empty row
            // none does.
            DestroyPartPreview();
            if (row.Part != null)
            {
                // The preview object carries only the part's name. Parenting it under the tools
                // view makes it turn with that view's rotation.
                _partPreview = new GameObject("Part preview: " + row.Name);
                _partPreview.transform.SetParent(ToolsViewController.Instance.transform);
                _partPreview.SetActive(_partPreviewVisible);
            }
            // Runs for the empty row too, with a null part.
            ShaderSettingsViewController.Instance.SetupMaterialListForSaberPart(SelectedPart);
        }
    }

    /// <summary>
    /// Trail width, length and custom saber trail of one saber; shown, it previews the trail and hands
    /// the trail material to the material editor.
    /// </summary>
    internal class TrailSettingsContainerHost : MonoBehaviour, IContainerHost, IMaterialDescriptor
    {
        [UIObject("TrailContainer")]
        private GameObject _container;

        /// <summary>
        /// Must be set through SetSaber before the panel is shown, since the bound properties and
        /// the preview read it.
        /// </summary>
        private SFSaber _saber;
        private GameObject _trailPreview;

        /// <summary>
        /// Each set writes straight into the saber and rebuilds the preview, so every new slider
        /// value makes a new preview object.
        /// </summary>
        [UIValue("TrailWidth")]
        private float TrailWidth
        {
            get => _saber.TrailWidth;
            set
            {
                _saber.TrailWidth = value;
                CreateTrailPreview();
            }
        }

        [UIValue("TrailLength")]
        private float TrailLength
        {
            get => _saber.TrailLength;
            set
            {
                _saber.TrailLength = value;
                CreateTrailPreview();
            }
        }

        /// <summary>
        /// Changes only the saber's flag; the preview isn't rebuilt.
        /// </summary>
        [UIValue("UseCustomSaberTrail")]
        private bool UseCustomSaberTrail
        {
            get => _saber.UseCustomSaberTrail;
            set => _saber.UseCustomSaberTrail = value;
        }

        public bool IsVisible
        {
            set
            {
                // Hiding removes the trail preview. Showing rebuilds it and makes this panel the
                // material editor's source.
                _container.SetActive(value);
                if (!value)
                {
                    Destroy(_trailPreview);
                    return;
                }
                CreateTrailPreview();
                ShaderSettingsViewController.Instance.SetMaterialDescriptor(this);
            }
        }

        public void SetSaber(SFSaber saber)
        {
            _saber = saber;
        }

        public void CreateTrailPreview()
        {
            // Replaces any earlier preview. The name records material, shader, width and length,
            // e.g. "Trail preview: Glow on Trail, width 1, length 20".
            Destroy(_trailPreview);
            _trailPreview = new GameObject($"Trail preview: {_saber.TrailMaterial.name} on {_saber.TrailMaterial.shader.name}, width {_saber.TrailWidth}, length {_saber.TrailLength}");
            _trailPreview.transform.SetParent(ToolsViewController.Instance.transform);
        }

        /// <summary>
        /// A single entry, so the material editor lists one trail material.
        /// </summary>
        public List<NamedMaterial> GetNamedMaterials() => new List<NamedMaterial> { new NamedMaterial("Trail", _saber.TrailMaterial) };

        /// <summary>
        /// With one material, any index reverts it.
        /// </summary>
        public void RevertMaterial(int index) => RevertAllMaterials();

        /// <summary>
        /// Reverting gives a plain copy of the default trail material.
        /// </summary>
        public void RevertAllMaterials() => _saber.TrailMaterial = new Material(SaberAssets.DefaultTrailMat);
    }

    internal class SettingsContainerHost : MonoBehaviour, IContainerHost
    {
        [UIObject("SettingsContainer")]
        private GameObject _container;

        public bool IsVisible
        {
            set => _container.SetActive(value);
        }
    }

    /// <summary>
    /// Lists the folders under the current one; choosing a row enters it.
    /// </summary>
    internal class FolderBrowser
    {
        [UIComponent("FolderBrowserModal")]
        private ModalView _modal;

        [UIComponent("FolderPath")]
        private TextMeshProUGUI _folderPath;

        [UIComponent("FolderList")]
        private CustomListTableData _folderList;

        /// <summary>
        /// The folder shown now. Close reports it, so choosing reports the folder last entered, not
        /// a listed row.
        /// </summary>
        private DirectoryInfo _folder;
        private DirectoryInfo[] _subFolders;
        private Action<bool, DirectoryInfo> _onSelect;

        /// <summary>
        /// The callback gets true with the shown folder when the choose action runs, false with it
        /// on cancel.
        /// </summary>
        public void Show(DirectoryInfo folder, Action<bool, DirectoryInfo> onSelect)
        {
            _onSelect = onSelect;
            Enter(folder);
            _modal.Show(true);
        }

        private void Enter(DirectoryInfo folder)
        {
            _folder = folder;
            // Sorted by name, so a chosen row index matches this array; a folder that can't be
            // read throws here.
            _subFolders = folder.GetDirectories().OrderBy(d => d.Name).ToArray();
            _folderPath.text = folder.FullName;
            _folderList.data.Clear();
            foreach (var subFolder in _subFolders)
                _folderList.data.Add(new CustomListTableData.CustomCellInfo(subFolder.Name));
            _folderList.tableView.ReloadData();
        }

        [UIAction("FolderSelected")]
        private void FolderSelected(TableView _, int row) => Enter(_subFolders[row]);

        [UIAction("ChooseFolder")]
        private void ChooseFolder() => Close(true);

        [UIAction("CancelFolder")]
        private void CancelFolder() => Close(false);

        private void Close(bool selected)
        {
            _modal.Hide();
            _onSelect(selected, _folder);
        }
    }
}
