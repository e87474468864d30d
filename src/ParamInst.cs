/*
 * Pins one device parameter within a project and device to a chain of data elements. The parameter
 * comes first in the chain and the addressed element last. Type, size and offset queries read the
 * last element, while identity queries read the first. The virtual name and type methods let
 * subclasses without such a chain supply their own values.
 */
using System.Diagnostics.CodeAnalysis;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using Utils = PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;
using System;
using Engine = PELTELOR.ElreVia.Core.Engine;

namespace PELTELOR.ElreVia.Trace
{
    public class ParamInst
    {
        /// <summary>
        /// Creates an instance of a ParamInst
        /// </summary>
        /// <param name="nProj">Handle of the project</param>
        /// <param name="gdDev">Guid of the device</param>
        /// <param name="elems">The parameter followed by its data elements</param>
        /// <param name="uiModuleType">Module type</param>
        /// <param name="uiInstance">Instance</param>
        public ParamInst(int nProj, Guid gdDev, IEnumerable<IDataElement4> elems, uint uiModuleType, uint uiInstance)
        {
            System.Diagnostics.Debug.Assert(nProj != -1 && gdDev != Guid.Empty);
            m_nProj = nProj;
            m_gdDev = gdDev;
            // The sequence is copied into an array once, so later changes to the source do not
            // affect the stored chain.
            m_elems = Utils.Fun.ToArr(elems);    // Zugriff auf source
            m_uiModuleType = uiModuleType;
            m_uiInstance = uiInstance;
            // These checks run only in debug builds, so release code relies on callers passing a
            // non-empty chain that starts with an IParameter.
            System.Diagnostics.Debug.Assert(m_elems.Length > 0 && m_elems[0] is IParameter);
        }
        /// <summary>
        /// DummyParamInst uses this constructor and supplies its name and type through overrides.
        /// The element array stays null.
        /// </summary>
        protected ParamInst() { }

        public int ProjectHandle { get { return m_nProj; } }
        public Guid DeviceGuid { get { return m_gdDev; } }
        public IParameter Parameter { get { return (IParameter)m_elems[0]; } }
        /// <summary>
        /// With a one-element chain, this is the parameter itself.
        /// </summary>
        public IDataElement4 Element { get { return m_elems[m_elems.Length - 1]; } }
        public uint ModuleType { get { return m_uiModuleType; } }
        public uint Instance { get { return m_uiInstance; } }

        public IDataElement4[] Elements { get { return m_elems; } }

        internal virtual string GetTypeString()
        {
            string stType = Element.GetTypeString();
            // Enumerations report their base type, which matches the choice made in
            // ParamHelper.GetParamInfo.
            if (Element.IsEnumeration)
                stType = Element.BaseType;
            return stType;
        }
        internal virtual string GetVisibleName()
        {
            return PH.VisibleName(this, false, false);
        }

        #region Variables
        readonly int m_nProj;
        readonly Guid m_gdDev;
        readonly IDataElement4[] m_elems;
        readonly uint m_uiModuleType;
        readonly uint m_uiInstance;
        #endregion
    }
}
