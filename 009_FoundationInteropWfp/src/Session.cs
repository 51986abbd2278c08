/*
 * Wraps a Windows Filtering Platform engine session: opening it yields the engine handle, and
 * every later provider, sublayer and filter call goes through that handle. The session counts as
 * sealed once the handle is assigned, so its key is fixed from then on. Objects must be added in
 * order: open the session, register a provider, add a sublayer under that provider, then add
 * filters to the sublayer. Each add method checks the sealed state of the objects involved and
 * seals the new object only after the native call succeeds.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Foundation.Annotations;
using Foundation.Common.Interop;
using Foundation.Extensions;
using Foundation.Interop.Memory;

namespace Foundation.Interop.Wfp
{
    [DebuggerDisplay("Session {Key}")]
    public sealed class Session : WfpObject, IDisposable
    {
        #region Fields
        private Guid _key = Guid.NewGuid();
        private FwpmEngineHandle _handle;
        #endregion

        #region Methods
        /// <summary>
        /// Maps the managed action to the native FWP_ACTION_BLOCK or FWP_ACTION_PERMIT value; any
        /// other action throws before the native call.
        /// </summary>
        private static UInt32 GetActionType(FilterAction action)
        {
            switch (action)
            {
                case FilterAction.Block:
                    return 0x00001001;
                case FilterAction.Permit:
                    return 0x00001002;
                default:
                    throw new NotSupportedException(String.Format(CultureInfo.InvariantCulture, "Filter action {0:G} is not supported.", action));
            }
        }
        #endregion

        #region Public Properties
        public Guid Key {
            get => this._key;
            // Once Open has assigned the handle, the key has already been sent to the engine, so
            // changing it is rejected.
            set {
                if (this.IsSealed())
                    throw new InvalidOperationException("You can't modify session key after it has been opened.");
                this._key = value;
            }
        }
        #endregion

        #region Public Methods
        public void Open()
            => this.Open(true);
        /// <summary>
        /// With dynamic true the engine deletes the objects added through this session when the
        /// session closes.
        /// </summary>
        public void Open(Boolean dynamic)
        {
            // When no display data exists, a Name built from the assembly's product name is
            // assigned before DisplayData is passed on.
            if (this.DisplayData == null)
                this.Name = this.GetType().Assembly.GetProductName();

            this.Open(this.DisplayData, dynamic);
        }
        public void RegisterProvider([NotNull] WfpProvider provider)
        {
            Check.NotNull(provider, nameof(provider));
            // The session must already be open and the provider not yet registered, since its key
            // and names are sent to the engine here.
            this.ThrowIfNotSealed();
            provider.ThrowIfSealed();
            if (provider.Name == null)
                provider.Name = this.GetType().Assembly.GetProductName() + " WfpProvider";
            var raw = new UnsafeNativeMethods.FWPM_PROVIDER0 {
                providerKey = provider.Key,
                displayData = {
                    name = provider.Name,
                    description = provider.Description
                }
            };

            Win32Error result = UnsafeNativeMethods.FwpmProviderAdd0(this._handle, ref raw, null);
            result.ToHRESULT().ThrowIfFailed();
            // The provider is sealed only after the engine accepted it, so a failed add leaves it
            // open to changes and retries.
            provider.Seal(this);
        }
        public void Dispose()
        {
            // The handle is not cleared, so IsSealed stays true after disposal and the session
            // cannot be reopened.
            if (this._handle != null)
                this._handle.Dispose();
        }

        protected override Boolean IsSealed()
            => this._handle != null;
        #endregion

        #region Internal Methods
        internal void Open([NotNull] DisplayData displayData, Boolean dynamic)
        {
            Check.NotNull(displayData, nameof(displayData));
            this.ThrowIfSealed();
            var raw = new UnsafeNativeMethods.FWPM_SESSION0 {
                flags = dynamic ? 0x00000001u : 0x00000000u,
                displayData = {
                    name = displayData.Name,
                    description = displayData.Description
                },
                sessionKey = this.Key
            };

            // A null server name opens the local engine, and UInt32.MaxValue lets the engine pick
            // its default authentication service.
            UnsafeNativeMethods.FwpmEngineOpen0(null, UInt32.MaxValue, null, in raw, out this._handle).ToHRESULT().ThrowIfFailed();
        }
        internal void AddSubLayer([NotNull] WfpProvider provider, [NotNull] SubLayer subLayer)
        {
            this.ThrowIfNotSealed();
            provider.ThrowIfNotSealed();
            subLayer.ThrowIfSealed();
            if (subLayer.Name == null)
                subLayer.Name = this.GetType().Assembly.GetProductName() + " SubLayer";
            // The native struct takes a pointer to the provider GUID, so its bytes are pinned for
            // the whole FwpmSubLayerAdd0 call.
            using (PinnedPrimitiveArray<Byte> providerKey = MemoryReference.Create(provider.Key.ToByteArray())) {
                var raw = new UnsafeNativeMethods.FWPM_SUBLAYER0 {
                    subLayerKey = subLayer.Key,
                    displayData = {
                        name = subLayer.Name,
                        description = subLayer.Description
                    },
                    providerKey = providerKey,
                    weight = (UInt16) subLayer.Weight
                };

                UnsafeNativeMethods.FwpmSubLayerAdd0(this._handle, ref raw, null).ToHRESULT().ThrowIfFailed();
            }
            subLayer.Seal(this, provider);
        }
        internal void AddFilter([NotNull] SubLayer subLayer, [NotNull] Filter filter)
        {
            this.ThrowIfNotSealed();
            subLayer.ThrowIfNotSealed();
            filter.ThrowIfSealed();
            if (filter.Name == null)
                filter.Name = this.GetType().Assembly.GetProductName() + " Filter";
            // The provider key is taken from the sublayer's provider and pinned, because the
            // filter struct also holds only a pointer to it.
            using (PinnedPrimitiveArray<Byte> providerKey = MemoryReference.Create(subLayer.Provider.Key.ToByteArray()))
            {
                var raw = new UnsafeNativeMethods.FWPM_FILTER0 {
                    filterKey = filter.Key,
                    displayData = {
                        name = filter.Name,
                        description = filter.Description
                    },
                    providerKey = providerKey,
                    layerKey = UnsafeNativeMethods.GetLayerGuid(filter.Layer),
                    subLayerKey = subLayer.Key
                };

                // Writes the filter weight straight into the native struct's weight field.
                filter.Weight.GetValue(ref raw.weight);

                FwpmConditionPtr conditionPtr = null;
                try {
                    // Without a condition the count and pointer stay zero and null, so the filter
                    // matches all traffic on its layer.
                    if (filter.Condition != null) {
                        conditionPtr = filter.Condition.CreateConditionPtr();
                        raw.numFilterConditions = (UInt32) conditionPtr.Count;
                        raw.filterCondition = conditionPtr.Address;
                    }

                    raw.action = new UnsafeNativeMethods.FWPM_ACTION0 { type = GetActionType(filter.Action) };
                    UnsafeNativeMethods.FwpmFilterAdd0(this._handle, ref raw, null, out var addedFilterId).ToHRESULT().ThrowIfFailed();

                    filter.Seal(this);
                } finally {
                    // The condition memory is freed in finally, once the native call has returned,
                    // whether the add succeeded or threw.
                    conditionPtr?.Dispose();
                }
            }
        }
        internal void DeleteFilter([NotNull] Filter filter)
        {
            this.ThrowIfNotSealed();
            filter.ThrowIfNotSealed();

            // The key is copied to a local because the native call takes it by reference.
            Guid key = filter.Key;
            UnsafeNativeMethods.FwpmFilterDeleteByKey0(this._handle, ref key).ToHRESULT().ThrowIfFailed();
        }
        #endregion
    }
}
