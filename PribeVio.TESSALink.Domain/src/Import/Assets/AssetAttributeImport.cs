/*
 * Adds four string values to AssetAttribute for import rows (data type, drop-down values, name and
 * Uom). Each value has its own backing field and is written through the base SetProperty.
 */
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Domain.Import.Assets
{
  public class AssetAttributeImport : AssetAttribute
  {
    private string _attributeName;
    private string _dataType;
    private string _dropDownValues;
    private string _uom;

    public AssetAttributeImport() : base()
    {
    }

    public string DataType
    {
      get { return _dataType; }
      set { SetProperty(ref _dataType, value); }
    }

    public string DropDownValues
    {
      get { return _dropDownValues; }
      set { SetProperty(ref _dropDownValues, value); }
    }

    /// <summary>
    /// Name is held in _attributeName, not in a field called _name, so look for that field when
    /// tracing it.
    /// </summary>
    public string Name
    {
      get { return _attributeName; }
      set { SetProperty(ref _attributeName, value); }
    }

    public string Uom
    {
      get { return _uom; }
      set { SetProperty(ref _uom, value); }
    }
  }
}
