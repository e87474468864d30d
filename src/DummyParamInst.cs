/*
 * A parameter instance with no device elements behind it, used where a parameter is unknown. It
 * keeps only a name and a best-fitting type, and the two overrides return these instead of reading
 * data elements.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Trace
{
    public class DummyParamInst : ParamInst
    {

        /// <summary>
        /// It uses the protected parameterless base constructor, so the base project handle, device
        /// and element array stay unset.
        /// </summary>
        internal DummyParamInst(string stParameterName, TypeClass tcBestFittingType)
        {
            _stParameterName = stParameterName;
            _tcBestFittingType = tcBestFittingType;
        }

        /// <summary>
        /// The best-fitting type stands in for the type of the unknown parameter.
        /// </summary>
        internal override string GetTypeString()
        {
            return _tcBestFittingType.ToString();
        }

        internal override string GetVisibleName()
        {
            return _stParameterName;
        }

        #region variables
        private readonly string _stParameterName;
        private readonly TypeClass _tcBestFittingType;
        #endregion
    }
}
