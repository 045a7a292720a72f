/*
 * Returns instrument driver objects by module name and requested type. The base service is asked
 * first. When it gives nothing, the method either reuses a DUT driver component already in the
 * container or builds a driver over the named device's direct IO, choosing the class from the
 * requested type. New drivers are cached in the inherited dictionary, which is emptied at the
 * start of any call where it holds two or more entries.
 */
namespace Agilent.CalTest.Modules.M9430xPretest.WrapperServices
{
    using System;
    using System.ComponentModel;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.CalTest.Common.Services;
    using Agilent.Etms.DutDrivers.MBO;

    using Agilent.Etms.Drivers;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers.MBO;

    [DesignerCategory("Code")]
    public class SubModuleService : Agilent.CalTest.Common.Services.SubModuleService
    {
        public SubModuleService(IEquipmentService eqService) :
            base(eqService)
        {
        }

        public override object GetSubmodule(object requestor, string moduleName, Type type, bool throwException)
        {
            // Because of this clearing, cached drivers are dropped whenever two have built up, and
            // they are looked up or built again on a later call.
            if (mDriverDictionary.Count >= 2)
            {
                mDriverDictionary.Clear();
            }
            // The base lookup is told not to throw; whether to throw is decided at the end of this
            // method.
            object driver = base.GetSubmodule(requestor, moduleName, false);
            IDirectIO ioDriver;
            // Prepared up front and replaced by any exception caught while building, so the caller
            // gets the underlying cause when throwException is true.
            Exception GetByNameFailed = new Exception(string.Format("SubModuleService could not find a match for {0} of type {1}", moduleName, type.Name));

            if (driver == null)
            {
                try
                {
                    // A request for the DUT driver type (its interface or its class) prefers a DUT
                    // driver component already in the container. Only if none is found is a new one
                    // built over direct IO.
                    if (type.IsAssignableFrom(typeof(M9430xDutDriver)))
                    {
                        if (Container != null)
                        {
                            foreach (IComponent component in Container.Components)
                            {
                                if (component is IM9430xDutDriver)
                                {
                                    driver = component as IM9430xDutDriver;
                                    break;
                                }
                            }
                        }
                        if (driver == null)
                        {
                            ioDriver = (IDirectIO)mEquipmentService.GetDevice(moduleName, typeof(IDirectIO));
                            if (ioDriver != null)
                            {
                                driver = new Agilent.Etms.DutDrivers.MBO.M9430xDutDriver(ioDriver);
                            }
                        }
                    }
                    else
                    {
                        ioDriver = (IDirectIO)mEquipmentService.GetDevice(moduleName, typeof(IDirectIO));
                        // Each branch matches when the requested type is that interface or one of
                        // its base types or interfaces, and the first match in this order wins;
                        // e.g. a request for object takes the DUT branch above. If no branch
                        // matches, driver stays null.
                        if (type.IsAssignableFrom(typeof(ICwSource)))
                        {
                            driver = new EsgCwSourceDriver(ioDriver);
                        }
                        else if (type.IsAssignableFrom(typeof(ISpectrumAnalyzer)))
                        {
                            driver = new XsaSpectrumAnalyzer(ioDriver);
                        }
                        else if (type.IsAssignableFrom(typeof(IMXASpectrumAnalyzer)))
                        {
                            driver = new MXASpectrumAnalyzer(ioDriver);
                        }
                        else if (type.IsAssignableFrom(typeof(IMXGRfSource)))
                        {
                            driver = new MXGRfSource(ioDriver);
                        }
                        else if (type.IsAssignableFrom(typeof(IPowerMeter)))
                        {
                            driver = new PowerMeter(ioDriver);
                        }
                        else if (type.IsAssignableFrom(typeof(IPowerSensor)))
                        {
                            driver = new PowerSensorWithEPM(ioDriver);
                            // The "<module name> Channel" flag selects the meter channel: "B" or
                            // "2", in any letter case, select B, and any other value selects A.
                            // Without the flag, the driver's own default channel is kept.
                            if (this.ConfigurationService != null &&
                                this.ConfigurationService.GetFlag(moduleName + " Channel") != null)
                            {
                                switch (this.ConfigurationService.GetFlag(moduleName + " Channel").ToUpper())
                                {
                                    case "B":
                                    case "2":
                                        ((PowerSensorWithEPM)driver).Channel = PwrMtrChannel.B;
                                        break;
                                    default:
                                        ((PowerSensorWithEPM)driver).Channel = PwrMtrChannel.A;
                                        break;
                                }
                            }
                        }
                        else if (type.IsAssignableFrom(typeof(IStepAttenuator)))
                        {
                            driver = new StepAttenuator(ioDriver);
                        }
                        else if (type.IsAssignableFrom(typeof(InstrumentBase)))
                        {
                            // The broadest fallback, reached only when none of the earlier
                            // interface branches matched.
                            driver = new StandAloneVisaInstrumentBase(ioDriver);
                        }
                    }
                    // Only a driver that was actually built is cached, under the module name.
                    if (driver != null)
                        mDriverDictionary.Add(moduleName, driver);
                }
                catch (Exception ex)
                {
                    GetByNameFailed = ex;
                }
            }
            // With throwException false, a failed lookup returns null instead of throwing.
            if (driver == null && throwException)
                throw GetByNameFailed;
            return driver;
        }
    }
}
