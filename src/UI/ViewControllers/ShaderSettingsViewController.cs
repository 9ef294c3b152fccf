/*
 * Edits the materials of the selected saber part or of the trail. A material descriptor supplies
 * named materials for the material list. Picking one selects its current shader in the shader
 * list, and the properties of that shader are listed for editing. Drop-downs filter the shader and
 * texture lists, each offering "All" followed by the database categories. Other controllers reach
 * this one through the static Instance to switch categories, set a descriptor or clear the view,
 * and texture picks go to whichever property object is current. When a part forbids material
 * editing, a message replaces the main container unless the user is a power user.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.ViewControllers;
using HMUI;
using SaberFactory.UI.Interfaces;
using SaberFactory.UI.UILib;
using SaberFactory.UI.ViewControllers.CellViewControllers;
using SaberFactory.Saber;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace SaberFactory.UI.ViewControllers
{
    internal class ShaderSettingsViewController : BSMLResourceViewController, IAnimatedViewController, ICustomViewController, IMaterialModifier
    {
        /// <summary>
        /// Assigned at the end of Setup, so it stays null until the view has been parsed.
        /// </summary>
        public static ShaderSettingsViewController Instance;

        /// <summary>
        /// Kept so the revert actions can restore materials and then rebuild the list from the same
        /// descriptor.
        /// </summary>
        private IMaterialDescriptor _materialDescriptor;
        /// <summary>
        /// Parallel to the rows of _materialList: row i in the table is material i in this list,
        /// and OnMaterialSelect relies on that.
        /// </summary>
        private List<Material> _materials = new List<Material>();

        [UIComponent("color-picker-modal")]
        private ModalColorPicker _colorPickerModal;

        [UIComponent("materialList")]
        private CustomListTableData _materialList;

        [UIValue("properties")]
        private List<object> _properties = new List<object>();

        [UIComponent("propertyList")]
        private CustomCellListTableData _propertyList;
        private Material _selectedMaterial;
        private int _selectedMaterialIndex;

        private string _selectedShaderCategory;
        private string _selectedTextureCategory;

        [UIComponent("ShaderDropDown")]
        private DropDownListSetting _shaderDropDown;

        [UIValue("ShaderCategories")]
        private List<object> _shaderCategories = new List<object>();

        [UIComponent("shaderList")]
        private CustomCellListTableData _shaderList;

        [UIValue("shaders")]
        private List<object> _shaders = new List<object>();

        [UIComponent("texture-dialog")]
        private ModalView _textureDialogModal;

        [UIComponent("TextureDropDown")]
        private DropDownListSetting _textureDropDown;

        [UIValue("TextureCategories")]
        private List<object> _textureCategories = new List<object>();

        /// <summary>
        /// Holds the textures currently shown, indexed the same way as the rows of the texture
        /// table.
        /// </summary>
        private List<SaberTexture> _textureList = null;

        [UIComponent("textureList")]
        private CustomListTableData _textureTable;

        [UIObject("MainContainer")]
        private GameObject _mainContainer;

        [UIObject("CustomizationDisabledText")]
        private GameObject _customizationDisabledText;

        public override string ResourceName => "SaberFactory.UI.Views.ShaderSettingsView.bsml";

        #region BSML Values
        [UIValue("CustomizationDisabledMessage")]
        private string _customizationDisabledMessage =>
            $"Customization for this saber is disabled\n\n" +
            $"You may ask the creator of this saber to allow customization";

        [UIValue("AdvancedMode")]
        private bool AdvancedMode
        {
            get => PluginConfig.Instance.AdvancedMode;
            set
            {
                PluginConfig.Instance.AdvancedMode = value;
                // Changing the mode rebuilds the property list at once, so entries whose
                // description starts with "!" appear or disappear immediately.
                if (_selectedMaterial)
                    SetupPropertyList(_selectedMaterial);
            }
        }

        #endregion

        #region BSML Actions

        [UIAction("#post-parse")]
        public void Setup()
        {
            // The values -23 and -6 are the x positions given to the shader and texture drop-down
            // buttons.
            SetupDropDown(_shaderDropDown.transform.parent, -23f);

            // "All" is added first, so it is choice 0 and the database categories follow in order.
            _shaderCategories.Add("All");
            foreach (var category in ShaderDatabase.ShaderCategories)
            {
                _shaderCategories.Add(category);
            }

            _shaderDropDown.UpdateChoices();
            // The part shader list is shown on first load, and the part texture list is shown
            // below.
            SelectShaderCategory("part", true);
            SetupShaderList("part");

            SetupDropDown(_textureDropDown.transform.parent, -6f);

            _textureCategories.Add("All");
            foreach (var category in TextureDatabase.TextureCategories)
            {
                _textureCategories.Add(category);
            }

            _textureDropDown.UpdateChoices();
            ShowTextureCategory("part");

            // Set only after both drop-downs and lists are built, so external calls through
            // Instance find a view that is already populated.
            Instance = this;
        }
        [UIAction("RevertMaterial")]
        private void RevertMaterial()
        {
            if (_materialDescriptor == null)
                return;

            // SetMaterialDescriptor rebuilds the list and selects row 0, so the earlier row is
            // saved here and then scrolled to and selected again.
            var prevSelected = _selectedMaterialIndex;
            _materialDescriptor.RevertMaterial(_selectedMaterialIndex);
            SetMaterialDescriptor(_materialDescriptor);
            _materialList.tableView.ScrollToCellWithIdx(prevSelected, TableViewScroller.ScrollPositionType.Beginning, true);
            _materialList.tableView.SelectCellWithIdx(prevSelected, true);
        }

        [UIAction("RevertMaterials")]
        private void RevertMaterials()
        {
            if (_materialDescriptor == null)
                return;

            _materialDescriptor.RevertAllMaterials();
            SetMaterialDescriptor(_materialDescriptor);
        }

        [UIAction("material-selected")]
        public void OnMaterialSelect(TableView _, int row)
        {
            // The row index is valid in _materials because SetupMaterialList fills that list and
            // the table together.
            _selectedMaterial = _materials[row];
            _selectedMaterialIndex = row;
            SelectShaderForMaterial();
        }

        [UIAction("ShaderCategorySelected")]
        private void ShaderCategorySelected(object value)
        {
            _selectedShaderCategory = (string)value;
            SetupShaderList(_selectedShaderCategory);
        }

        [UIAction("TextureCategorySelected")]
        private void TextureCategorySelected(object value)
        {
            // Activates the texture dialog before its list is rebuilt for the chosen category.
            _textureDialogModal.gameObject.SetActive(true);
            _selectedTextureCategory = (string)value;
            SetupTextureList(_selectedTextureCategory);
        }

        [UIAction("shader-selected")]
        private void OnShaderSelect(TableView _, UIShaderObject uiShader)
        {
            // Ignores a shader pick while no material is selected, for example after Clear.
            if (_selectedMaterial == null) return;
            _selectedMaterial.shader = uiShader.SaberShader.Shader;
            SetupPropertyList(_selectedMaterial);
        }

        [UIAction("texture-selected")]
        private void TextureSelected(TableView _, int row)
        {
            // The pick goes to the property that opened the dialog, held in the static
            // CurrentProperty. If no property is set, the pick is ignored.
            if (UIMaterialPropertyObject.CurrentProperty != null)
            {
                var texture = _textureList[row];
                UIMaterialPropertyObject.CurrentProperty.SelectTexture(texture.Texture);
            }
        }

        [UIAction("texture-dialog-none")]
        private void ClearTexture()
        {
            if (UIMaterialPropertyObject.CurrentProperty == null) return;
            UIMaterialPropertyObject.CurrentProperty.ClearTexture();
        }
        #endregion

        #region Interface Implementations

        public void SelectShaderCategory(string category, bool callback = true)
        {
            // Names are compared case-insensitively, and an unknown name returns with nothing
            // changed. Otherwise the drop-down cell is selected and the shader list is rebuilt
            // directly.
            var index = _shaderCategories.FindIndex(c => ((string)c).Equals(category, System.StringComparison.InvariantCultureIgnoreCase));
            if (index == -1) return;
            _shaderDropDown.dropdown.SelectCellWithIdx(index);
            ShaderCategorySelected(category);
        }

        public void SelectTextureCategory(string category, bool callback = true)
        {
            // This only moves the drop-down cell. ShowTextureCategory rebuilds the list itself.
            var index = _textureCategories.FindIndex(c => ((string)c).Equals(category, System.StringComparison.InvariantCultureIgnoreCase));
            if (index == -1) return;
            _textureDropDown.dropdown.SelectCellWithIdx(index);
        }

        public void ShowTextureCategory(string catName)
        {
            SelectTextureCategory(catName, false);
            _textureDropDown.Value = catName;
            SetupTextureList(catName);
        }

        private void SetupDropDown(UnityEngine.Transform dropDownParent, float xPos)
        {
            // destroy the text element, that's not used
            var dropdownTextElement = dropDownParent.GetComponentsInChildren<TextMeshProUGUI>()
                .FirstOrDefault(c => c.name == "Label");
            // Removes the child text named "Label", then widens the "Dropdown" child to 50 and
            // places it at the given x.
            Extensions.Destroy(dropdownTextElement.gameObject);

            // set dropdown width and position
            var dropdownButton = dropDownParent.Find("Dropdown") as RectTransform;
            var sizeDelta = dropdownButton.sizeDelta;
            sizeDelta.x = 50f;
            dropdownButton.sizeDelta = sizeDelta;
            var anchoredPosition = dropdownButton.anchoredPosition;
            anchoredPosition.x = xPos;
            dropdownButton.anchoredPosition = anchoredPosition;
        }

        public void ShowCustomizationPopup(bool show)
        {
            // Returns early when the message is already in the requested state, so the two objects
            // are never toggled needlessly.
            if ((_customizationDisabledText.activeSelf && show) ||
                (!_customizationDisabledText.activeSelf && !show))
                return;

            // The message and the main container are always switched in opposite directions, so
            // only one of them is active.
            _customizationDisabledText.SetActive(show);
            _mainContainer.SetActive(!show);
        }
        #endregion
        #region Setup Tables

        private void SetupMaterialList(List<NamedMaterial> namedMaterials)
        {
            // The materials and the table cells are built in a single pass, so their indices
            // match.
            var matList = new List<Material>();
            _materialList.data.Clear();

            foreach (var namedMaterial in namedMaterials)
            {
                var cellInfo = new CustomListTableData.CustomCellInfo(namedMaterial.MaterialName);
                _materialList.data.Add(cellInfo);
                matList.Add(namedMaterial.Material);
            }
            _materials = matList;

            _materialList.tableView.ReloadData();
            // Row 0 is selected with the callback flag set, so the first material's shader and
            // properties load. An empty descriptor leaves nothing selected.
            if (_materialList.data.Count > 0)
            {
                _materialList.tableView.ScrollToCellWithIdx(0, TableViewScroller.ScrollPositionType.Beginning, true);
                _materialList.tableView.SelectCellWithIdx(0, true);
            }
        }

        public void SetupMaterialListForSaberPart(PartsInternal.Part part)
        {
            // A null part clears the view. A part that allows editing, or any part for a power
            // user, gets its descriptor. Otherwise the view is cleared and the disabled message is
            // shown.
            if (part == null)
                Instance.Clear();
            else if (part.IsMaterialEditingAllowed || Plugin.User.IsPoweruser)
                Instance.SetMaterialDescriptor(part.MaterialSetter);
            else
            {
                Instance.Clear();
                Instance.ShowCustomizationPopup(true);
            }
        }

        private void SetupShaderList(string category)
        {
            Extensions.ClearList(_shaderList);

            // Adds one UIShaderObject for each shader in the category to the bound list before the
            // table reloads.
            foreach (var shader in ShaderDatabase.GetByCategory(category))
            {
                _shaders.Add(new UIShaderObject(shader));
            }

            _shaderList.tableView.ReloadData();
            SelectShaderForMaterial();
        }

        private void SelectShaderForMaterial()
        {
            // The check uses Unity's bool conversion, so a destroyed or missing material is also
            // skipped.
            if (!_selectedMaterial) return;
            var selectedShaderName = _selectedMaterial.shader.name;

            // When the shader is found, its row is selected with the callback flag set, and
            // OnShaderSelect then rebuilds the property list.
            var index = _shaders.FindIndex(sh => (sh as UIShaderObject).Name == selectedShaderName);
            if (index != -1)
            {
                _shaderList.tableView.ScrollToCellWithIdx(index, TableViewScroller.ScrollPositionType.Beginning, true);
                _shaderList.tableView.SelectCellWithIdx(index, true);
            }
            else
            {
                // If the material's shader is not in the current category list, the properties are
                // built directly.
                SetupPropertyList(_selectedMaterial);
            }
        }

        private void SetupPropertyList(Material mat)
        {
            Extensions.ClearList(_propertyList);

            // A description starting with "_" is always hidden. A leading "!" marks an advanced
            // entry, which is shown only in advanced mode with the "!" removed, so "!Glow" becomes
            // "Glow". Names in IgnoredProperties are skipped.
            for (int i = 0; i < mat.shader.GetPropertyCount(); i++)
            {
                var name = mat.shader.GetPropertyName(i);
                var desc = mat.shader.GetPropertyDescription(i);
                if(desc.StartsWith("_")) continue;
                if(desc.StartsWith("!"))
                {
                    if (!AdvancedMode) continue;
                    else desc = desc.Substring(1);
                }
                if(!UIMaterialPropertyObject.IgnoredProperties.Contains(name))
                    _properties.Add(new UIMaterialPropertyObject(i, name, desc, mat, _colorPickerModal, _textureDialogModal));
            }

            _propertyList.tableView.ReloadData();
        }

        private void SetupTextureList(string cat)
        {
            // Destroys the icon sprites made by the previous call before the cells are dropped.
            foreach (var cell in _textureTable.data)
                Destroy(cell.icon);
            _textureTable.data.Clear();

            _textureList = TextureDatabase.GetByCategory(cat);
            foreach (var texture in _textureList)
            {
                // Each sprite covers the whole texture, with its pivot at the bottom-left corner.
                var sprite = Sprite.Create(texture.Texture,
                    new Rect(0, 0, texture.Texture.width, texture.Texture.height), Vector2.zero);

                var cellInfo = new CustomListTableData.CustomCellInfo(texture.Name, texture.Path.Author, sprite);
                _textureTable.data.Add(cellInfo);
            }

            _textureTable.tableView.ReloadData();
        }
        #endregion
        public void OnOpen()
        {

        }
        public void OnFullyOpen()
        {
            
        }
        public void OnExit()
        {
            __Deactivate(true, true, false);
        }

        public void SetMaterialDescriptor(IMaterialDescriptor descriptor)
        {
            // A null descriptor clears the view instead of being stored.
            if (descriptor == null)
            {
                Clear();
                return;
            }

            // A valid descriptor hides the disabled message if it is showing.
            if (_customizationDisabledText.activeSelf)
                ShowCustomizationPopup(false);
            _materialDescriptor = descriptor;
            SetupMaterialList(descriptor.GetNamedMaterials());
        }

        public void Clear()
        {
            // Dropping the selected material stops AdvancedMode and SelectShaderForMaterial from
            // rebuilding properties for it.
            _selectedMaterial = null;
            _materialList.data.Clear();
            Extensions.ClearList(_propertyList);
            _materialList.tableView.ReloadData();
            _propertyList.tableView.ReloadData();
        }
    }
}
