/*
 * Result record that ParamHelper.GetParamInfo fills for one parameter. State says how far the
 * lookup got. The size, offset, identity and class fields are meaningful only as far as the checks
 * before a failure state were passed.
 */
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Trace
{
    internal sealed class ParamInfo : IParamInfo
    {
        /// <summary>
        /// Starts as Success and is replaced by the first failing check.
        /// </summary>
        public EParamState State
        {
            get { return _eParamState; }
            set { _eParamState = value; }
        }
        public AddressFlags AddressFlags
        {
            get { return _eAddressFlags; }
            set { _eAddressFlags = value; }
        }
        public uint Bitsize
        {
            get { return _uiBitsize; }
            set { _uiBitsize = value; }
        }

        /// <summary>
        /// Byte count rounded up from Bitsize. A value above 8 leads to NonValidSize.
        /// </summary>
        public uint Size
        {
            get { return _uiBytesize; }
            set { _uiBytesize = value; }
        }
        /// <summary>
        /// Whole bytes of the element's bit offset. The remainder is in BitOffset.
        /// </summary>
        public uint Offset
        {
            get { return _uiOffset; }
            set { _uiOffset = value; }
        }

        /// <summary>
        /// Holds -1 when the element starts on a byte boundary, otherwise a bit position from 1 to
        /// 7.
        /// </summary>
        public int BitOffset
        {
            get { return _iBitOffset; }
            set { _iBitOffset = value; }
        }
        public uint ParameterId
        {
            get { return _uiParameterId; }
            set { _uiParameterId = value; }
        }

        public uint ModuleType
        {
            get { return _uiModuleType; }
            set { _uiModuleType = value; }
        }

        public uint Instance
        {
            get { return _uiInstance; }
            set { _uiInstance = value; }
        }

        public Core.LanguageModel.TypeClass Clazz
        {
            get { return _clazz; }
            set { _clazz = value; }
        }
        #region variables
        EParamState _eParamState;
        AddressFlags _eAddressFlags;
        uint _uiBitsize;
        uint _uiBytesize;
        uint _uiParameterId;
        uint _uiModuleType;
        uint _uiInstance;
        uint _uiOffset;
        int _iBitOffset;
        Core.LanguageModel.TypeClass _clazz;
        #endregion
    }
}
