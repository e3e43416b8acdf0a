using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Solvira.Math;
using Solvira.Math.SpecialStructures;
using Solvira.Utility;

using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// Class defining the ForcePlate connexion built between AMTI and its supplier DLL
    /// </summary>
    /// <docs_source path="Device/Device_AMTI.md"/>
    public class ForcePlateDevice_AMTI : ForcePlateDevice_Base
    {
        /// <summary>
        /// Structure of a data flow received from AMTI plates
        /// </summary>
        [Serializable]
        public class AMTIData
        {
            /// <summary>
            /// Position of this dataset in the float buffer (dataset slot times DATASET_SIZE), not
            /// a sample counter.
            /// </summary>
            public int index;
            public Vector3 force;
            public Vector3 moment;
            public float sync;

            /// <summary>
            /// CoP in millimetres from the moment-to-vertical-force ratio, with x taken from My and
            /// y from Mx. For example My = 10 and Fz = 700 give x = 1000 * 10 / 700, about 14.3.
            /// When Fz is zero, as in an empty AMTIData, the float division yields infinity or NaN
            /// instead of throwing, so callers gate on weight first.
            /// </summary>
            public Vector2 CoP => new Vector2
            {
                x = 1000f * moment.y / force.z,
                y = 1000f * moment.x / force.z,
            };
        }

        /// <summary>
        /// Constant for gravity (Used for conversion from mass to force)
        /// </summary>
        public static readonly float GRAVITY_CONSTANT = 9.80665f;

        /// <summary>
        /// Per-axis scale applied only to the flexible-mode CoP before it is normalised; (1, 1)
        /// leaves it unchanged.
        /// </summary>
        internal Vector2        coefficient = Vector2.one;

        /// <summary>
        /// Replaced as a whole object by GetDataFromPlate, so readers on another thread see either
        /// the old or the new sample, never a half-written one.
        /// </summary>
        protected AMTIData      _rawData;
        protected AMTIData      _smoothedData;
        protected Vector2       _flexibleModeRealCoP;
        protected        TimeScaledAverage<Vector2> _flexibleModeCoPAverage;

        /// <summary>
        /// Thread that runs Thread_ReadingLoop; it is created and started outside this class.
        /// </summary>
        internal                ThreadController _readingThread;

        private int             _detectedDeviceCount;
        private int             _currentAmp;
        private bool            _dataFlow;
        /// <summary>
        /// Circular store of DATA_BUFFER_MAX_DATASET_COUNT slots, each holding DATASET_SIZE floats
        /// per detected amplifier. It is written by the reading thread and read by
        /// GetDataFromPlate.
        /// </summary>
        private float[]         _dataBuffer;
        private volatile bool   CollectingData;
        /// <summary>
        /// Running dataset count written by the reading thread; wrapped modulo
        /// DATA_BUFFER_MAX_DATASET_COUNT at the start of a poll once it is a packet past the end,
        /// so it never drops back below one packet while data flows.
        /// </summary>
        private int             _dataBuffer_datasetIndex;
        /// <summary>
        /// Number of datasets in one USB packet. GetDataFromPlate reads the dataset that sits this
        /// many slots behind the write position.
        /// </summary>
        private const int       _devicePacketDatasetCount = 16;
        /// <summary>
        /// At 1000 Hz, 20000 slots hold about 20 seconds of history per amplifier.
        /// </summary>
        private int             DATA_BUFFER_MAX_DATASET_COUNT = 20000;

        /// <summary>
        /// Floats per dataset: index, Fx, Fy, Fz, Mx, My, Mz, sync.
        /// </summary>
        private const int       DATASET_SIZE                   = 8;
        private const int       DATASETS_PER_PACKET = 16;

        /// <summary>
        /// 16 datasets of 8 four-byte floats each, which gives 512 bytes.
        /// </summary>
        private const int       PACKET_SIZE         = 512;

        private Average<float>  _receptionDatasetAvg = new Average<float>();

        private float           _receptionFrequ_Datasets;
        private float           _receptionFrequ_Packets;

        /// <summary>
        /// Milliseconds the reading thread sleeps between polls while data is flowing.
        /// </summary>
        private int             _threadLatency = 10;

        /// <summary>
        /// Platform length and width in millimetres. This default is replaced when the amplifier
        /// memory holds a valid size.
        /// </summary>
        private float           _platformLength = 501.65f;
        private float           _platformWidth  = 501.65f;

        // --- DLL IMPORT

        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLGetVersionID();

        /// <summary>
        /// Call first.
        /// Initializes the DLL for use. This is the first function that must be called
        /// before any other function in the DLL may be called.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void   fmDLLInit();

        /// <summary>
        /// Returns >0 if the initialization procedures initiated in fmDLLInit() are complete and the DLL
        /// may now be used.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLIsDeviceInitComplete();

        /// <summary>
        /// Returns 1 if Setup program is run at least once since install. OK
        /// Returns 0 if Setup program is never run. Must run AMTIUsbDevice.exe.
        /// Returns 2 if more than one Mac address is detected. Must deactivate the network card drivers.
        /// Returns 3 if MAC is changed after being registered. Drivers reset
        /// Returns 4 if GlobalID string from registry does not match one in DLL
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLSetupCheck();

        /// <summary>
        /// Pre-allocates buffer space to the incoming USB packets. It is suggested that the call
        /// be made after fmDLLInit() is called. Currently, the USB packet is 512 bytes
        /// and filled with 16 (8-float) datasets.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmDLLSetUSBPacketSize(int size);

        /// <summary>
        /// Always call this function after fmDLLInit() is complete, to obtain the number of amplifiers
        /// that are currently attached to USB2 hubs.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLGetDeviceCount();


        /// <summary>
        /// Selects a specific physical amplifier to which subsequent DLL calls will be sent. Only
        /// one amplifier may be selected at any one time for viewing but other device parameters
        /// may be modified while another amplifier is being viewed.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmDLLSelectDeviceIndex(int index);


        /// <summary>
        /// Returns the currently selected amplifier index.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLGetDeviceIndex();


        /// <summary>
        /// Commits all current amplifier configurations to the unit’s memory (usually custom AD gains
        /// and excitation assignments only). Device must be selected first with fmDLLSelectDeviceIndex();
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLSaveConfiguration();


        /// <summary>
        /// Cleanly shuts down the DLL following the exit from the USB Device list. Corrects for all
        /// Windows operations taking place during run-time.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLShutDown();


        /// <summary>
        /// Tells the application if the DLL reset sequence was initiated by the fmDLLShutDown()
        /// function. 0 if not affiliated with the fmDLLShutDown() function. 1 if it was. Main window
        /// should being closed when 1 is returned.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmIsDLLShutDown();


        /// <summary>
        /// Reset is TRUE when one wishes to send data in one and only one packet ("Single Packet
        /// Mode" or "lbvMode"). Reset is FALSE when multiple-packet transmissions are desired.
        /// Packet transmission and counting is reset when fmBroadcastStop() is called.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastRunMode(int mode);


        /// <summary>
        /// Returns the amplifier run mode 1 is Single Packet Mode, 0 is Normal mode.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLGetRunMode();

        /// <summary>
        /// Returns the amplifier run mode 1 is Single Packet Mode, 0 is Normal mode.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmGetRunMode();


        /// <summary>
        /// Sets the genlock AD sampling to slave mode 1 or master mode 0. Default is 0.
        /// SAVE DATA TO EEPROM AFTER SELECTION!
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastGenlock(int mode);


        /// <summary>
        /// Returns current AD Sampling mode, 1 is Slave, 0 is Master.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLGetGenlock();


        /// <summary>
        /// Sets the AD sampling rate to one of 5 values: 250,500,750,1000,2000 Hz.
        /// When loading a platform calibration the correct acquisition rate is also set.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastAcquisitionRate(int rate);


        /// <summary>
        /// Returns the acquisition rate: one of 5 values: 250,500,750,1000,2000 Hz.
        /// Using the Automatic mode will return the 250Hz acquisition rate.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLGetAcquisitionRate();

        /// <summary>
        /// Returns the acquisition rate: one of 5 values: 250,500,750,1000,2000 Hz.
        /// Using the Automatic mode will return the 250Hz acquisition rate.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmGetAcquisitionRate();


        /// <summary>
        /// Called after all preparatory calls have been made. This call configures the platform for
        /// data sampling. The amplifiers will begin to stream data to the computer on screen.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastStart();

        /// <summary>
        /// Stops the data stream for all connected amplifiers. Turns off excitation for all loaded
        /// amplifiers.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastStop();

        /// <summary>
        /// Zeroes all connected amplifiers whose current view mode is not zeroed.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastZero();

        /// <summary>
        /// Call Windows PostMessage() with Params USB2_WM_AMPDATA_READY and dwDevID
        /// Tells application when data are ready to be read from on board memory. The NULL
        /// parameter will prevent further messages from being sent.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmDLLPostDataReadyMessages(int mode);

        /// <summary>
        /// the threadID must be a valid thread running on the computer. The hook must
        /// be initialized to communicate via the USB using thread pump messages. Messages similar to 
        /// the above is sent to this thread via the PostThreadMessage() Windows call. Application handle
        /// is DWORD.  If 0, user thread msgs off.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmDLLPostUserThreadMessages(uint threadID);


        /// <summary>
        /// Determines whether to return data in the standard AMTI format (applicable to 
        /// most ForceLink-enabled applications) or whether to limit the number of data returned to the 
        /// computer.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmDLLSetDataFormat(int format);


        /// <summary>
        /// Stores streaming data to data, if amplifier packets are awaiting viewing.
        /// Data is modified by Hardware Max/Min Settings and is either Normal (5V Counts) or Signed
        /// (65535 Counts) Data.  Size is the count of floats allocated by the calling process. This DLL
        /// utilizes 8 floats per datum (for 6 channels, SYNC, and Reserved). Returns the number of
        /// float data points stored to the Data Pointer. 
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLGetTheFloatDataLBVStyle(float[] data, int size);

        /// <summary>
        /// Called by StartDataFlow before fmBroadcastStart so the stream starts from a reset state.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastResetSoftware(); 

        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmResetSoftware();


        /// <summary>
        /// Writes an amplifier configuration to the attached EepROM. Amplifier must be selected with
        /// fmDLLSelectDevice()
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastSave();

        /// <summary>
        /// Writes an amplifier configuration to the attached EepROM. Amplifier must be selected with
        /// fmDLLSelectDevice()
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSave();


        /// <summary>
        /// Apply AD gains and excitations in "limited" mode. Custom Gains and excitations will be skipped. Only
        /// state register gains and the standard set table excitations are used.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmApplyLimited();


        /// <summary>
        /// Override of the AD excitation and gain configurations to custom settings. Data must be provided in
        /// channel order 0,1,2,3,4,5.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetCurrentGains(int[] ldata);

        /// <summary>
        /// Override of the AD excitation and gain configurations to custom settings. Data must be provided in
        /// channel order 0,1,2,3,4,5.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetCurrentGains(int[] ldata);

        /// <summary>
        /// Override of the AD excitation and gain configurations to custom settings. Data must be provided in
        /// channel order 0,1,2,3,4,5.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetCurrentExcitations(int[] ldata);

        /// <summary>
        /// Override of the AD excitation and gain configurations to custom settings. Data must be provided in
        /// channel order 0,1,2,3,4,5.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetCurrentExcitations(int[] ldata);


        /// <summary>
        /// 7-Float Data Array (index + 6 channels) with "masking" offsets zeroing out the streamed data. Call before fmStart. 
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetChannelOffsetsTable(float[] fdata);


        /// <summary>
        /// Returns a 7-float array of the current "masking" offsets  (index + 6 channels). The offsets are those
        /// determined by the last call to either fmDLLSetChannelOffsetsTable or fmDLLCallibrateZero.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetChannelOffsetsTable(float[] fdata);


        /// <summary>
        /// Modifies the DSC correction as a function of cable length in feet. Only use with CLR-10 or 12 cable!
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetCableLength(float fdata);


        /// <summary>
        /// Returns the current cable length for the selected amplifier in feet.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern float fmGetCableLength();


        /// <summary>
        /// Instructs the application to on-the-fly mode it estimates force and moment (Fz, Mx, My) from the streaming 
        /// sensor signals. It requires knowledge of both sensitivity matrix and Sensor ID assignment established in code. 
        /// Mode constants are CAL_STANDARD_55 = 1, CAL_INVERTED_55 = 2 -- for a non-conventional Z load.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetMatrixMode(int mode);

        /// <summary>
        /// Returns integer constant value regarding the current DLL load matrix mode. Mode constants are
        /// CAL_STANDARD_55 = 1, CAL_INVERTED_55 = 2
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmGetMatrixMode();


        /// <summary>
        /// Instructs the DLL to compute forces and moments in a new coordinate system: rotated clockwise about the 
        /// ..normal axis. Useful for sleds/ramps where the platform may be at an angle to the horizontal. The rotation is 
        /// ...specified in degrees, but only applies when the DLL has data selected for processing.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetPlatformRotation(float rotation);


        /// <summary>
        /// Returns the rotation of the platform in degrees.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern float fmGetPlatformRotation();


        // --- Current max/min voltages

        /// <summary>
        /// Keeps track of the actual minimum and maximum voltage values at any particular point in time in a bipolar 
        /// ..system from ±5V. Based on 24bit A/Ds but scaled to 16 bit unsigned integer (65535 bits). Values from 24 bits 
        /// ...are downshifted to the Max/Min range, and a rolling min/max is kept in memory , providing a way for determining 
        /// ....if a given load change is equal to 100% that of an expected full scale load.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmUpdateMechanicalMaxAndMin();


        /// <summary>
        /// Returns rolling MechMax and MechMin ( ±5V range ) values for all 6 channels as well as the rolling absolute max and min. 14 float data array.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmGetMechanicalMaxAndMin(float[] data);

        /// <summary>
        /// Keeps track of the actual minimum and maximum voltage values at any particular point in time in a bipolar 
        /// ..system from ±Aref. Based on 24bit A/Ds but scaled to 16 bit unsigned integer (65535 bits). Values from 24 bits 
        /// ...are downshifted to the Max/Min range, and a rolling min/max is kept in memory for each channel, providing a way for determining 
        /// ....if a given load change is equal to 100% that of an expected full scale load.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmUpdateAnalogMaxAndMin();


        /// <summary>
        /// Returns rolling AnalogMax and AnalogMin values for this amplifier..values for each of the six channels in floating point representation. Data is prepared for ten floats.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmGetAnalogMaxAndMin(float[] data); 


        /// <summary>
        /// Changes the firmware ordering from the current numbers with an index 0 thru 15 (as displayed in 
        /// ..DLLSelectDeviceIndex() function calls) to arbitarily assigned priority numbers. These numbers are sent 
        /// ...to the amplifiers through the USB cable, and when ArrayMat's "specialized order" mode is used, are sent to the 
        /// ....computer along with the streamed loading data. 
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmDLLSetPlatformOrder(int[] device_map);


        /// <summary>
        /// Sets the (maximum) time in milliseconds for which successful sequential samplings of both the 
        /// ...big and small dots on the ordering LCDs must be recorded in order for ForceLink to advance the order sampling 
        /// ....process (8 nominal). To set ordering threshold to 5ms, param = .005.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastPlatformOrderingThreshold(float value);

        /// <summary>
        /// Init the ordering process for consecutive Order Sampling Tracks 1-10. Amplifiers will be looped to read
        /// order from visual display for each individual platform. No user intervention is required other than selecting (clicking) and isolating 
        /// .....the order LCDs. A user can specify a specialized ordering threshold time interval that both the large AND small dot 
        /// ......must remain on for in order for the amplifier to advance the order. - MaxOrderingThreshold
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmDLLStartPlatformOrdering();


        /// <summary>
        /// Returns 1 when order sampling is complete and platform assignment (high# -> low#) is prepared for input to fmDLLSetPlatformOrder.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmDLLIsPlatformOrderingComplete();

        /// <summary>
        /// Closes any open windows and aborts the platform order sampling process.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmDLLCancelPlatformOrdering();


        /// <summary>
        /// Returns an integer for the current plateform type (1 = OR6, 2 = BP, 3 = LG)
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmGetProductType();


        /// <summary>
        /// Returns the amplifier model number attached to the platform. For 6-channel DLL applications, these numbers 
        /// are going to be 0000-4063, 5000S (OR5 amplifier) or Wireless (4133). Pass an array of CHARS/bytes to this function.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetAmplifierModelNumber(byte[] Cdata); //char* Cdata

        /// <summary>
        /// Returns the amplifier serial number attached to the platform. The USB-2 digital board will typially 
        /// have the same serial number as the amplifier itself. Pass an array of CHARS/bytes to this function.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetAmplifierSerialNumber(byte[] Cdata);

        /// <summary>
        /// Returns the amplifier firmware FPGA Verilog File version.
        /// Pass an array of 16 CHARS/bytes to this function.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetAmplifierFirmwareVersion(byte[] Cdata); //char* cdata

        /// <summary>
        /// Returns the date of the calibration done at the factory for the amplifier. Pass an array of 16 CHARS/bytes to this function
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetAmplifierDate(byte[] Cdata); //char* cdata


        /// <summary>
        /// Returns the gains stored in EepROM as 6-channel float array.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetGainTable(float[] data);  //float* data

        /// <summary>
        /// Returns the excitations stored in EepROM as 6-channel float array.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetExcitationTable(float[] data);

        /// <summary>
        /// Returns the analog output gains from the current device EepROM as 6-channel float array. DAC outputs are 
        /// not gain and excitation sensitive. Rather, they assume a linear voltage output from -10 to +10V. The gain of this 
        /// line is dependent on the platform capacity. Options are d2(3): 26280, d4,5,6,7: 13140/7320, d8,9: 3675, d10,11: 1839, 
        /// d12, 13: 2.496, d14(15): 996.974364/7.5757. Gains are in Volts/(unit force)
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetDACGainsTable(float[] data);

        /// <summary>
        /// Returns the current device DAC offset from EepROM as 6-channel float array. Volts.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetDACOffsetTable(float[] data);


        /// <summary>
        /// Sets the analog output gains in the current device EepROM as 6-channel float array. DAC outputs are 
        /// not gain and excitation sensitive. Rather, they assume a linear voltage output from -10 to +10V. The gain of this 
        /// line is dependent on the platform capacity. Options are d2(3): 26280, d4,5,6,7: 13140/7320, d8,9: 3675, d10,11: 1839, 
        /// d12, 13: 2.496, d14(15): 996.974364/7.5757. Gains are in Volts/(unit force).
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetDACSensitivityTable(float[] data);


        /// <summary>
        /// Reads the internal DAC gains. Gains are stored in bits/Newton. Differs from fmDLLGetDACGainsTable().
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetDACSensitivities(float[] data);


        /// <summary>
        /// Returns the amplifier board's reference voltage in Volts. 4.096V is the nominal value.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern float fmGetADRef();


        /// <summary>
        /// Sets the platform date in the currently selected amplifier board's EepROM. 16 character 
        /// string including null terminator.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetPlatformDate(byte[] Cdata);

        /// <summary>
        /// Gets the platform date stored in EepROM. 16 character 
        /// string including null terminator.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetPlatformDate(byte[] Cdata);


        /// <summary>
        /// Sets the platform model name (AMTI NetForce vs OR6 vs MC vs IAS) in the currently selected amplifier board's EepROM. 16 character 
        /// string including null terminator.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetPlatformModelNumber(byte[] Cdata);

        /// <summary>
        /// Gets the platform model name (AMTI NetForce vs OR6 vs MC vs IAS) stored in EepROM. 16 character 
        /// string including null terminator.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetPlatformModelNumber(byte[] Cdata);


        /// <summary>
        /// Sets the platform serial number in the currently selected amplifier board's EepROM. 16 character 
        /// string including null terminator.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetPlatformSerialNumber(byte[] Cdata);

        /// <summary>
        /// Gets the platform serial number stored in EepROM. 16 character 
        /// string including null terminator.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetPlatformSerialNumber(byte[] Cdata);


        /// <summary>
        /// Sets the platform length and width in the currently selected amplifier board's EepROM. The dimensions
        /// must include leading zeros as the sting length is used in the read process to extract the numbers from
        /// the EepROM memory. 16 character string belongs to each dimenstion including null terminator.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetPlatformLengthAndWidth(byte[] Ldata, byte[] Wdata);

        /// <summary>
        /// Reads the platform length and width in the currently selected amplifier board's EepROM. The dimensions
        /// are stored with leading zeros appearing as needed. 16 character string belongs to each dimenstion including null terminator.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetPlatformLengthAndWidth(byte[] Ldata, byte[] Wdata);


        /// <summary>
        /// Sets the three dimensional XYZ offset of the local coordinate system of the particular platform - defined in cm relative to the upper left hand corner of the 
        /// plates. Always 3 float array. See manual. Stored in currently selected amplifier board's EepROM.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetPlatformXYZOffsets(float[] data);

        /// <summary>
        /// Returns the three dimensional XYZ offset of the local coordinate system of the particular platform, if it exists - defined in cm relative to the upper left hand corner of the 
        /// plates. Always 3 float array. See manual.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetPlatformXYZOffsets(float[] data);


        /// <summary>
        /// Sets the three dimensional force- moment capacities of the attached platform. This is calculated from capacity in Newtons. Stored in currently selected amplifier board's EepROM.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetPlatformCapacity(float[] data);

        /// <summary>
        /// Returns the 3D force moment capacities of the given platform equalling six float array.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetPlatformCapacity(float[] data);


        /// <summary>
        /// Sets a 6 value float array of bridge resistances in Ohms for the six individual load channels in the currently selected amplifier board's EepROM.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetPlatformBridgeResistance(float[] data);

        /// <summary>
        /// Returns a 6 value float array of bridge resistances in Ohms for the six individual load channels.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetPlatformBridgeResistance(float[] data);


        /// <summary>
        /// Sets the platform sensitivity matrix with a 37 value float array. Some values written to the array are referred to local origin. Origin may not be at center.
        /// The inverted sensitivity matrix has 36 values, cubed of the six capacities with other terms for moment and force channel cross coupling. Array is 37 floats with last float capacity to which the matrix scales. Applies to AMTI NetForce XYZ DMS platforms but not others. Sets matrix in currently selected amplifier board's EepROM.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetInvertedSensitivityMatrix(float[] data);

        /// <summary>
        /// Returns the platform sensitivity matrix with a 37 value float array. Some values written to the array are referred to local origin. Origin may not be at center.
        /// The inverted sensitivity matrix has 36 values, cubed of the six capacities with other terms for moment and force channel cross coupling. Array is 37 floats with last float capacity to which the matrix scales. Applies to AMTI NetForce XYZ DMS platforms but not others. 
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmGetInvertedSensitivityMatrix(float[] data);


        /// <summary>
        /// Signals the currently selected amplifier board to flash the front panel LEDs (HW1.2).
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmSetBlink();

        /// <summary>
        /// Signals the currently selected amplifier board to initiate a hardware reset. USB connection will be lost within 500 ms. (HW1.2)
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmResetHardware();

        /// <summary>
        /// Signals the application to lock all operations for one second and reset the USB hub and all subsidiary devices including cables, amplifiers, and platforms.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern void fmBroadcastResetUSB();


        /// <summary>
        /// Indicates to the DLL that this is an Optima project determined by MAC address recognition.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmBroadcastCheckOptima(int[] data);

        /// <summary>
        /// Reads the value of the status bits from the optima box and LED. Note that this function takes time to execute.
        /// For instance :
        /// 195 Software:USER 7.2 Calibration file download in progress!
        /// 194 Software:USER 6.2 Downloading! Status on LED is blinking. Download in progress
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmOptimaGetStatus();

        /// <summary>
        /// Sends kRUN or kABORT to OPTIMA device. Flag is either 0 or 1 depending on Abort or Run, This function returns PDR_ERR because it takes time to execute.
        /// Warning: You should call that function after a short delay from button press.
        ///  And it would help to turn back on buttons after a timer loop expires. Note: you MUST have a custom OptimaCalFile.cal
        ///  file prepared and packaged with desktop projects where the platform shares calibration values from the device.
        ///  When using OptimaToolBar, it returns the handle.
        /// 
        /// 193 Run selected
        /// 192 Failed to Run. Calibration file missing
        /// 191 Abort selected
        /// 190 Failed to ABORT
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmOptimaDownloadCalFile(int flag);

        /// <summary>
        /// Reads the value of the status bits from the optima box and LED. Note that this function takes time to execute..
        /// 197 Computer OK. following download of Cal File.
        /// 196 Resetting Software download callback.
        /// </summary>
        [DllImport("AMTIUSBDevice.dll")]
        public static extern int fmIsOptimaDownloadComplete();

        #region FUNCTIONS

        /// <summary>
        /// Plate size and spacing come from the project's AMTI settings; the built-in defaults are
        /// used when any part of that chain is null.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            _platformModelSettings.platformSize = Tools.Projects.GetProject()?.PackageData?.staticVR_AMTISettings?.platformSize 
                                                  ?? new Vector2(215f, 360f);

            _platformModelSettings.platformSpace = Tools.Projects.GetProject()?.PackageData?.staticVR_AMTISettings?.platformSpace 
                                                   ?? new Vector2(277f, 0f);
            Debug.Log("AMTI Plates Initialized");
        }

        /// <summary>
        /// Drives the state machine once per call. Nothing happens until Activate has created it or
        /// while the manager's usage is Null.
        /// </summary>
        public override void Update()
        {
            // When system is not in use, do not update
            if (PersistentSingleton<StaticVR_Manager>.Instance.usage == DeviceUsage.Null || _stateMachine == null)
                return;

            _stateMachine.Process();
        }

        /// <summary>
        /// Creates the research state machine only when none exists or when the manager is not
        /// found, so an existing running machine is kept.
        /// </summary>
        public override void Activate()
        {
            SolviraPackageDebug.Log("Activate device", "AMTI", StaticVR_Manager.Verbose, "StaticVR");

            if (_stateMachine == null || StaticVR_Manager.IsFound() == false)
                _stateMachine = new StateMachine(new AMTIState_Research());
        }

        /// <summary>
        /// Zeroing is only sent while running; in any other state the call is ignored.
        /// </summary>
        public override void Tare()
        {
            if (GetState() == State.Running) 
                fmBroadcastZero();
        }

        public override State GetState() => base.GetState();

        /// <summary>
        /// Get the local CoP considering the configured position of the shoes on the plate
        /// </summary>
        /// <returns> Local CoP [-1 - 1] </returns>
        public override Vector2 GetCoP()
        {
            // Below the minimal weight, CoP would come from a near-zero Fz and could blow up, so
            // zero is returned instead.
            if (GetWeight() < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight) 
                return Vector2.zero;
            return GetLocalCoP(GetRealCoP());
        }

        public override Vector2 GetRealCoP()
        {
            if (GetWeight() < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight) 
                return Vector2.zero;
            return _smoothedData?.CoP ?? Vector2.zero;
        }

        /// <summary>
        /// Weight in kilograms from the magnitude of the whole force vector divided by g. For
        /// example 686.5 N / 9.80665 is about 70 kg. Values under the minimal weight are reported
        /// as 0.
        /// </summary>
        public override float GetWeight()
        {
            if (GetState() != State.Running) return 0f;

            // _smoothedData is null until GetDataFromPlate has run once.
            float force  = _smoothedData?.force.magnitude ?? 0f;
            float weight = force / GRAVITY_CONSTANT;

            return Mathf.Abs(weight) < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight ? 0f : weight;
        }

        public Vector2 GetRawCoP()
        {
            if (GetWeight() < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight) 
                return Vector2.zero;
            // _rawData is set on every GetDataFromPlate call; before the first call this
            // dereference would hit null.
            Vector2 cop = _rawData.CoP;
            return GetLocalCoP(cop);
        }

        /// <summary>
        /// Uses the time-averaged CoP from GetDataFromPlate, scaled per axis by coefficient and
        /// then normalised.
        /// </summary>
        public override Vector2 GetFlexibleModeCoP()
        {
            if (GetWeight() < PersistentSingleton<StaticVR_Manager>.Instance.minimalWeight) 
                return Vector2.zero;
            // Apply coefficient to CoP
            Vector2 cop = new(
                _flexibleModeRealCoP.x * coefficient.x,
                _flexibleModeRealCoP.y * coefficient.y
            );
            return GetLocalCoP(cop);
        }

        /// <summary>
        /// Calls all necessary functions to write initialisation of AMTI device
        /// </summary>
        internal async Task<bool> InitDLL(int packetSize = PACKET_SIZE, int dataFormat = 1, int runMode = 0, int genLock = 0)
        {
            // -- Init the DLL
            fmDLLInit();
            // Gives the DLL time to start its initialisation before completion is polled.
            await Task.Delay(250);

            // -- Wait for complete initialization
            int countdown = 100;
            // Polls up to 100 times at 100 ms, which is about 10 seconds before giving up.
            while(countdown-- > 0 && fmDLLIsDeviceInitComplete() <= 0)
                await Task.Delay(100);

            // countdown only reaches -1 when every poll failed. A success on the last poll leaves
            // it at 0.
            if (countdown < 0)
            {
                Debug.LogError("Initialization timed out!");
                return false;
            }

            // -- Get the number of ASM detected
            _detectedDeviceCount = fmDLLGetDeviceCount();

            // -- Set the packet size of each USB data stream packet received
            fmDLLSetUSBPacketSize(packetSize);

            // -- Sets whether amplifier pings the computer when data are ready to be read. In most cases, 0 
            // - here tells each amplifier that it will poll for data when an Update of graphics data in the thread is called.
            fmDLLPostDataReadyMessages(0);

            // -- Data format set to one of two states - the AMTI standard or performance oriented and limiting.
            fmDLLSetDataFormat(dataFormat);

            // -- One of two state - Normal, or Single Packet  
            fmBroadcastRunMode(runMode);

            // -- Determines genlock (the color of the LED output on hub in stopped state)
            fmBroadcastGenlock(genLock);

            // -- Selects the acquisition rate
            fmBroadcastAcquisitionRate(1000);

            // Lets the broadcast settings reach the amplifiers before the caller continues.
            await Task.Delay(100);
            Debug.Log("AMTI DLL Initialized !");
            return true;
        }

        /// <summary>
        /// Call relevant DLL functions in order to initialize AMTI plates
        /// </summary>
        internal bool InitPlate()
        {
            // Only the first amplifier is selected; any others are counted but never read
            // individually here.
            if (_detectedDeviceCount > 0)
            {
                _currentAmp = 0;
                ChooseAmp(_currentAmp);
                Debug.Log("AMTI Plate Initialized !");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selects a specific plate from a DLL index 0-15
        /// </summary>
        private void ChooseAmp(int index)
        {
            // Out-of-range indices are ignored silently, which leaves the previous selection and
            // size in place.
            if (index < 0 || index >= _detectedDeviceCount)
                return;

            // -- Specific Device selected for the SDK
            fmDLLSelectDeviceIndex(index);

            // -- Gets serial number
            byte[] serialNumber = new byte[16];
            // Each identity string is read into a 16-byte buffer; any unused trailing bytes are
            // decoded too and stay in the logged text.
            fmGetAmplifierSerialNumber(serialNumber);
            Debug.Log("AmpID = " + Encoding.Default.GetString(serialNumber));

            // -- Gets model number
            byte[] modelNumber      = new byte[16];
            fmGetAmplifierModelNumber(modelNumber);
            Debug.Log("AmpModel = " + Encoding.Default.GetString(modelNumber));

            // -- Gets calibration date
            byte[] calibrationDate  = new byte[16];
            fmGetAmplifierDate(calibrationDate);
            Debug.Log("AmpDate = " + Encoding.Default.GetString(calibrationDate));

            // -- Gets the platform serial number
            byte[] platformSerialNumber = new byte[16];
            fmGetPlatformSerialNumber(platformSerialNumber);
            Debug.Log("PlatformID = " + Encoding.Default.GetString(platformSerialNumber));

            // -- Get L and W
            // - Ignored for AMTI NetForce
            // - An exception can be thrown if no EepROM
            try
            {
                // The DLL returns length and width as 16-byte text in inches; 25.4 converts them
                // to millimetres.
                byte[] lengthCaracters = new byte[16];
                byte[] widthCaracters = new byte[16];
                fmGetPlatformLengthAndWidth(lengthCaracters, widthCaracters);

                // float.Parse throws on text it cannot parse, including trailing NULs, and that
                // falls through to the defaults below.
                _platformLength = 25.4f * float.Parse(Encoding.Default.GetString(lengthCaracters), System.Globalization.CultureInfo.InvariantCulture);
                _platformWidth = 25.4f * float.Parse(Encoding.Default.GetString(widthCaracters), System.Globalization.CultureInfo.InvariantCulture);
            }
            // - Default
            catch (Exception)
            {
                // Fallback size of 501.65 mm, which is 19.75 inches.
                _platformLength = 501.65f;
                _platformWidth = 501.65f;
            }
        }

        /// <summary>
        /// Start data flow with appropriate parameters
        /// </summary>
        internal async void StartDataFlow()
        {
            // Resets the software and waits before starting. The index is cleared before _dataFlow
            // is set, so the reading thread starts from slot 0.
            fmBroadcastResetSoftware();
            await Task.Delay(250);
            _dataBuffer_datasetIndex = 0;
            _dataFlow = true;
            fmBroadcastStart();
            Debug.Log("AMTI data flow started !");
        }

        /// <summary>
        /// Stop data flow
        /// </summary>
        internal async Task StopDataFlow()
        {
            // _dataFlow stays true for about 250 ms after the stop is sent; CloseDLL awaits this,
            // the running state's Exit does not.
            fmBroadcastStop();
            await Task.Delay(250);
            _dataFlow = false;
            Debug.Log("AMTI data flow stopped !");
        }

        /// <summary>
        /// Closing DLL and all its threads
        /// </summary>
        internal async Task CloseDLL()
        {
            // StopDataFlow is awaited, so the reading thread has stopped polling before the DLL
            // shuts down.
            if (_dataFlow) await StopDataFlow();

            await Task.Delay(200);
            // Shutdown is skipped when the DLL reports it has already shut down, so a second close
            // does nothing.
            if (fmIsDLLShutDown() != 1)
            {
                fmDLLShutDown();
                await Task.Delay(500);
                
                Debug.Log("DLL Closed");
            }
        }

        /// <summary>
        /// This is where the buffer is handled
        /// This function is used from outside this class to manage packets
        /// </summary>
        internal void GetDataFromPlate()
        {
            // Reads only once at least one full packet has arrived. Before that, an empty sample
            // is published, and its zero force gives zero weight.
            if (IsDataFlow() && _dataBuffer_datasetIndex >= _devicePacketDatasetCount)
            {
                try
                {
                    // Reads the dataset one packet behind the write index, which the thread has
                    // finished copying. The slot is offset by the amplifier and scaled to floats.
                    // For example, index 48 with 1 device gives (32 * 1 + 0) * 8 = 256.
                    int index = ((_dataBuffer_datasetIndex - _devicePacketDatasetCount) % DATA_BUFFER_MAX_DATASET_COUNT * _detectedDeviceCount + _currentAmp) * DATASET_SIZE;
                    var data = new AMTIData
                    {
                        index   = index,

                        force = new Vector3(
                            _dataBuffer[index + 1],
                            _dataBuffer[index + 2],
                            _dataBuffer[index + 3]),
                        moment = new Vector3(
                            _dataBuffer[index + 4],
                            _dataBuffer[index + 5],
                            _dataBuffer[index + 6]),
                        sync     =  _dataBuffer[index + 7]
                    };
                    
                    // Index 0 of the dataset, the sample index, is skipped; forces come from
                    // floats 1 to 3 and moments from floats 4 to 6.
                    _rawData = data;
                }
                catch(Exception e)
                {
                    // An out-of-range read or a null buffer publishes an empty sample instead of
                    // stopping the caller.
                    Debug.LogException(e);
                    _rawData = new AMTIData();
                }
            }
            else
                _rawData = new AMTIData();

            // -- Do nothing for data smoothing because no amti options is available atm

            _smoothedData = _rawData;

            // -- Flexible mode smoothed cop processing
            if (_flexibleModeCoPAverage == null)
                _flexibleModeCoPAverage = new TimeScaledAverage<Vector2>(500);
            // Every call adds a sample; below the minimal weight, as for an empty one with zero
            // force, GetRealCoP gives zero instead of a NaN CoP.
            _flexibleModeCoPAverage.AddValue(GetRealCoP());
            _flexibleModeRealCoP = _flexibleModeCoPAverage.GetLinearSmoothAvg(PersistentSingleton<StaticVR_Manager>.Instance.flexibleModeSmoothnessDuration);
        }

        internal bool IsDataFlow() => _dataFlow;

        /// <summary>
        /// Thread that runs during all the process. Every amps datas are stalked
        /// Warning : Return of PDR_DATA_READY is disable here because of the threading working (contrary to lbv working)
        /// </summary>
        internal void Thread_ReadingLoop()
        {
            // Runs until the manager's shutdown begins and then returns, which ends the thread.
            Debug.Log("AMTI reading thread created !");

            // -- Called one time
            _dataBuffer     = new float[DATA_BUFFER_MAX_DATASET_COUNT * DATASET_SIZE * _detectedDeviceCount];

            // Times each poll so the reception rate is in datasets per second.
            Stopwatch stopwatch = Stopwatch.StartNew();

            // -- The main loop
            while (!StaticVR_Manager.IsShutdownInProgress())
            {
                if (IsDataFlow())
                {
                    // -- Thread data stalking function (AMTI dll end)
                    int count           = _detectedDeviceCount * DATASETS_PER_PACKET * DATASET_SIZE;
                    // Sized for one packet from every amplifier. The DLL is told this float count
                    // and returns how many floats it stored.
                    float[] rawData     = new float[count];

                    // Cycle BufferSize (circular buffer)
                    if (_dataBuffer_datasetIndex >= DATA_BUFFER_MAX_DATASET_COUNT + _devicePacketDatasetCount)
                        _dataBuffer_datasetIndex      %= DATA_BUFFER_MAX_DATASET_COUNT; 

                    // Taken after wrapping, so the dataset count for this poll can be worked out
                    // even if the index wraps during the drain.
                    int        firstChecked       = _dataBuffer_datasetIndex;

                    // Drains every queued packet before sleeping, so a long sleep only delays data
                    // and does not drop it.
                    while (fmDLLGetTheFloatDataLBVStyle(rawData, count) > 0)
                    {
                        // -- Copy new received packet into data buffer
                        int destIndex = (_dataBuffer_datasetIndex % DATA_BUFFER_MAX_DATASET_COUNT) * DATASET_SIZE * _detectedDeviceCount;
                        // Copies the full count whatever the DLL returned. destIndex advances by
                        // 16 datasets each time and stays aligned only because 20000 is a multiple
                        // of 16.
                        Array.Copy(rawData, 0, _dataBuffer, destIndex, count);

                        // - Set Datas reception flag
                        _dataBuffer_datasetIndex  += DATASETS_PER_PACKET;
                    }

                    // -- Calculate stats
                    int newDatasetReceivedCount = _dataBuffer_datasetIndex - firstChecked;
                    // Corrects for wrap. For example, going from 19984 to 16 after the drain gives
                    // -19968, and adding 20000 gives 32.
                    if (newDatasetReceivedCount < 0)
                        newDatasetReceivedCount += DATA_BUFFER_MAX_DATASET_COUNT;

                    _receptionDatasetAvg.AddValue(newDatasetReceivedCount / (float)stopwatch.Elapsed.TotalSeconds);

                    _receptionFrequ_Datasets    = _receptionDatasetAvg.GetLinearSmoothAvg(1000);
                    // Packet rate derived from the dataset rate, 16 datasets per packet. For
                    // example 1000 datasets/s gives 62.5 packets/s.
                    _receptionFrequ_Packets     = _receptionFrequ_Datasets / DATASETS_PER_PACKET;

                    stopwatch.Restart();

                    // -- Thread sleep
                    Thread.Sleep(_threadLatency);
                }
                else
                    Thread.Sleep(200);
            }

            Debug.Log("AMTI reading thread closed !");
        }

        /// <summary>
        /// Get CoP in local coordinates
        /// </summary>
        /// <returns>local CoP [-1 - 1]</returns>
        private Vector2 GetLocalCoP(Vector2 realCoP) =>
            new(
                realCoP.x / (_platformWidth / 2f),
                realCoP.y / (_platformLength / 2f)
            );

        #endregion

        /// <summary>
        /// Clears the state machine before closing. CloseDLL is not awaited, so shutdown continues
        /// after this returns.
        /// </summary>
        public override void ForcedClosure()
        {
            _stateMachine?.ForceState(null);
            CloseDLL();
        }

        public override bool QuitAllowed(bool silentMode = false)
        {
            // Blocks quitting while the state machine runs and the manager exists. Without a state
            // machine yet, quitting is allowed.
            if (_stateMachine != null && _stateMachine.IsRunning() && StaticVR_Manager.IsFound())
            {
                SolviraPackageDebug.Log("Blocked closure", "AMTI Plate must be closed properly", StaticVR_Manager.Verbose, "StaticVR");
                return false;
            }

            SolviraPackageDebug.Log("Authorized closure", "AMTI Plate closed", StaticVR_Manager.Verbose, "StaticVR");
            return true;
        }
    }
}
