using System;
using Agilent.NPIM943X.Debug;

namespace Agilent.NPIM943X.RFIO
{
	/// <summary>
	/// This class provides functions of cannon2.5 debugboard.
	/// </summary>
	public class RFIODebugBoardDriverCannon25
	{
		#region Field

		private Register_Debug mRegister  = null;
		public	const int LO_WRITE = 0;
		public	const int LO1_DATA_BYTE_LENGTH = 5;
		public	const int LO1_ORIGINAL_BYTE_LENGTH = 4;
		public	const int LO1_DATA_BIT_LENGTH = 38;

		private	RFIO_SrcReg mSrcReg;
		private	RFIO_RcvReg mRcvReg;
		private	RFIOLOReg mLOReg;
		/// <summary>
		/// Shared by every instance. Index 0 is the LO frequency, 1 the source frequency, 2 the
		/// prescaler, 3 the pump current and 4 the down current. The last three entries are not
		/// read here.
		/// </summary>
		public static decimal[] LO1_value = { 3400, 100, 2, 127,0,0,0,0};

		#endregion

		/// <summary>
		/// Cannon25 debugboard enum of source port path.
		/// </summary>
		public enum SrcTxPath
		{
			/// <summary>
			/// High Power
			/// </summary>
			HiPower	=	0,
			/// <summary>
			/// Through Path.
			/// </summary>
			Thru	=	1,
			/// <summary>
			/// Attenuator.
			/// </summary>
			Att		=	2
		}

		/// <summary>
		/// Cannon25 debugboard enum of source port selection definition.
		/// </summary>
		public enum SrcPortSel
		{
			/// <summary>
			/// Tx port version of Hewlett device.
			/// </summary>
			Tx	=	0,
			/// <summary>
			/// Tx arm of coupled port version of Hewlett dualport device.
			/// </summary>
			HD	=	1,
			/// <summary>
			/// Ground
			/// </summary>
			GND	=	2
		}
		/// <summary>
		/// Cannon25 debugboard enum of receiver port path select definition.
		/// </summary>
		public enum RcvPortSel
		{
			/// <summary>
			/// Rx port version of Hewlett device.
			/// </summary>
			Rx	=	0,
			/// <summary>
			/// Rx arm of coupled port version of Hewlett device.
			/// </summary>
			HD	=	1,
			/// <summary>
			/// Ground.
			/// </summary>
			GND	=	2
		}
		/// <summary>
		/// Cannon25 debugboard enum of source mixer path select definition.
		/// </summary>
		public enum SrcMixerPath
		{
			/// <summary>
			/// Normal.
			/// </summary>
			Normal	=	0,
			/// <summary>
			/// Mixer.
			/// </summary>
			Mixer	=	1
		}

		#region Constructor

		/// <summary>
		/// Construct a Cannon25 debugboard driver object.
		/// </summary>
		/// <param name="newReg">Debugboardregister object.</param>
		public RFIODebugBoardDriverCannon25(Register_Debug	newReg)
		{
			// All three register wrappers share this one Register_Debug, so they all write to the
			// same board connection.
			mRegister	=	newReg;
			mSrcReg= new RFIO_SrcReg(mRegister);
			mRcvReg= new RFIO_RcvReg(mRegister);
			mLOReg=new RFIOLOReg(mRegister);
		}
		#endregion

		/// <summary>
		/// Turn On the DebugBoard.
		/// </summary>
		public void DebugboardPsOn()
		{
			mRegister.Ininitial_Debug();
			// Control word written to the board control address after initialization.
			mRegister.Write_Data("40D",mRegister.Board_Control_address);
		}

		/// <summary>
		/// Turn On the DebugBoard.
		/// </summary>
		/// <param name="returnstatus">Selects the overload that returns the initialization status.</param>
		/// <returns>Initialization status; 1 if the board was initialized.</returns>
		public int DebugboardPsOn(bool returnstatus)
		{
			// The power-on word is written only when initialization returns 1. Any other status is
			// returned with the board left unpowered.
			int k=mRegister.Ininitial_Debug(true);
			if (k==1)
			{
				mRegister.Write_Data("40D",mRegister.Board_Control_address);
			}
			return k;
		}

		/// <summary>
		/// Close	the DebugBoard port.
		/// </summary>
		public void CloseDebug()
		{
			mRegister.Close_Debug();
		}

		//***************************************************
		#region Source DebugBoard Function
		//***************************************************
		/// <summary>
		/// Reset the Debugboard.
		/// </summary>
		public void RFIODefaultSetting()
		{
			// Resets all attenuators to 0 and turns off the preamp, port diodes and loopback
			// before the LO is powered and programmed.
			Set_First_Src_Attn(0);
			Set_Second_Src_Attn(0);
			Set_Rec_Attn(0);
			Set_UpLink_PA_On_Off(false);
			PB_Diode_SRC_RFIO1Port_EN(false);
			PB_Diode_SRC_RFIO2Port_EN(false);
			SourceRFIO1_En(false);
			Src_LOOPBACK_EN(false);
			VCOPLLPwrOn_Off(true);
			VCOPLLOn_Off(true);
			VCOPwrOn_Off(true);
			// Waits 300 ms after the PLL and VCO supplies and switch are set, before the
			// synthesizer registers are written.
			System.Threading.Thread.Sleep(300);
			// The LO defaults are written only after the power latches above have been applied.
			LO1_Write();
			// With false, SW1 is written 0 and SW2 is written 1, because SW2 is inverted.
			SetVCOChannel(false);
		}

		/// <summary>
		/// Read the DebugBoard active temperature.
		/// </summary>
		public double ReadRFIOTemperature()
		{
			double Temp_read = mRegister.ReadRFIOTemp();
			return Temp_read;
		}

		/// <summary>
		/// Select RFIO Unit Source Port path,
		/// DebugBoard (U10 MAX4651 U22 MAX7306) switch control.
		/// </summary>
		/// <param name="EnumDLPorts">Source port enum.</param>
		public void Source_Port_Selection_Sw_U10(System.Enum	EnumDLPorts)
		{
			int mPath1=0;
			int mPath2=0;
			// Unboxing a different enum type throws InvalidCastException. A SrcPortSel value
			// outside the listed cases leaves both bits 0, the same as HD.
			SrcPortSel  mEnumDLPorts=(SrcPortSel)EnumDLPorts;
			switch	(mEnumDLPorts)
			{
				case SrcPortSel.Tx:
					mPath1	=	1;
					mPath2	=	1;
					break;
				case SrcPortSel.GND:
					mPath1	=	1;
					mPath2	=	0;
					break;
				case SrcPortSel.HD:
					mPath1	=	0;
					mPath2	=	0;
					break;
			}

			// Both selection bits are latched first and then sent together by one Apply.
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcPathSel1,mPath1);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcPathSel2,mPath2);
			mSrcReg.Apply();
		}
		/// <summary>
		/// DebugBoard Un200 MAX4604 switch control.
		/// For turning on or off the loop back function of RFIO source.
		/// For Cannon25 option 402 only RFIO2.
		/// </summary>
		/// <param name="IsSoureLPB">Source loop back is on if true.</param>
		public void Src_LOOPBACK_EN(bool IsSoureLPB)
		{
			int mSrcLpbEn=0;
			if(IsSoureLPB)
			{
				mSrcLpbEn	=	1;
			}
			else
			{
				mSrcLpbEn	=	0;
			}
			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.RecLoopbackEn2,mSrcLpbEn);
			mRcvReg.Apply();
		}
		/// <summary>
		/// Set IIC UU80 Attenuator for RFIO1.
		/// Control the Cannon25 debugboard RFIO Unit Source Attenuator 1.
		/// Attn610Value is the value of attenuation.
		/// </summary>
		/// <param name="Att610Value">Source attenuator value.</param>
		public void Set_First_Src_Attn(int Att610Value)
		{
			int Att610	=	Att610Value;
			string	BinString610="";
			string	BinStringTemp="00000";
			string Att16_610,Att8_610,Att4_610,Att2_610,Att1_610;

			// The attenuation is rendered in binary and left-padded to five digits, so only 0 to
			// 31 map to bits. For 13, "1101" becomes "01101": 16 off, 8 on, 4 on, 2 off, 1 on.
			BinString610=Convert.ToString(Att610,2);
			// A value above 31 or a negative value gives six or more digits. No case matches, so
			// the padded string keeps "00000" and all five bits are written as 0. A length of 5
			// never occurs, because zero converts to "0".
			switch((5-BinString610.Length))
			{
				case 0:
					BinStringTemp=BinString610;
					break;
				case 1:
					BinStringTemp=BinString610.Insert(0,"0");
					break;
				case 2:
					BinStringTemp=BinString610.Insert(0,"00");
					break;
				case 3:
					BinStringTemp=BinString610.Insert(0,"000");
					break;
				case 4:
					BinStringTemp=BinString610.Insert(0,"0000");
					break;
			}
			// Index 4 is the least significant digit, index 0 the 16 dB bit.
			Att1_610=BinStringTemp.Substring(4,1);
			Att2_610=BinStringTemp.Substring(3,1);
			Att4_610=BinStringTemp.Substring(2,1);
			Att8_610=BinStringTemp.Substring(1,1);
			Att16_610=BinStringTemp.Substring(0,1);

			int	mAtt1_610=int.Parse(Att1_610);
			int	mAtt2_610=int.Parse(Att2_610);
			int	mAtt4_610=int.Parse(Att4_610);
			int	mAtt8_610=int.Parse(Att8_610);
			int	mAtt16_610=int.Parse(Att16_610);

			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn1_16dB,mAtt16_610);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn1_8dB,mAtt8_610);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn1_4dB,mAtt4_610);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn1_2dB,mAtt2_610);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn1_1dB,mAtt1_610);

			mSrcReg.Apply();
		}

		/// <summary>
		/// Set IIC UU80 Attenuator for RFIO2.
		/// Control the Cannon25 debugboard RFIO Unit Source Attenuator 2.
		/// </summary>
		/// <param name="Att640Value">Source attenuator value.</param>
		public void Set_Second_Src_Attn(int Att640Value)
		{
			int Att640	=	Att640Value;
			string	BinString640="";
			string	BinStringTemp="00000";
			string Att16_640,Att8_640,Att4_640,Att2_640,Att1_640;

			// Same five-bit encoding as Set_First_Src_Attn. Values outside 0 to 31 clear all five
			// bits.
			BinString640=Convert.ToString(Att640,2);
			switch((5-BinString640.Length))
			{
				case 0:
					BinStringTemp=BinString640;
					break;
				case 1:
					BinStringTemp=BinString640.Insert(0,"0");
					break;
				case 2:
					BinStringTemp=BinString640.Insert(0,"00");
					break;
				case 3:
					BinStringTemp=BinString640.Insert(0,"000");
					break;
				case 4:
					BinStringTemp=BinString640.Insert(0,"0000");
					break;
			}
			Att1_640=BinStringTemp.Substring(4,1);
			Att2_640=BinStringTemp.Substring(3,1);
			Att4_640=BinStringTemp.Substring(2,1);
			Att8_640=BinStringTemp.Substring(1,1);
			Att16_640=BinStringTemp.Substring(0,1);

			int	mAtt1_640=int.Parse(Att1_640);
			int	mAtt2_640=int.Parse(Att2_640);
			int	mAtt4_640=int.Parse(Att4_640);
			int	mAtt8_640=int.Parse(Att8_640);
			int	mAtt16_640=int.Parse(Att16_640);

			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn2_16dB,mAtt16_640);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn2_8dB,mAtt8_640);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn2_4dB,mAtt4_640);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn2_2dB,mAtt2_640);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcAttn2_1dB,mAtt1_640);

			mSrcReg.Apply();
		}

		/// <summary>
		/// DebugBoard Un204 MinCircuit MAXW2-3-D-18 switch control.
		/// Turn on of off RFIO1.
		/// For Cannon25 option 208 and 402 only RFIO1.
		/// </summary>
		/// <param name="IsEnable">Enable UL RFIO1.</param>
		public void SourceRFIO1_En(bool IsEnable)
		{
			int Src_RFIO1_En=0;
			if(IsEnable)
			{
				Src_RFIO1_En=1;
			}
			else
			{
				Src_RFIO1_En=0;
			}

			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcRfio1PortEn,Src_RFIO1_En);
			mSrcReg.Apply();
		}

		/// <summary>
		/// Control RFIO Unit 49.6GHz frequency plan for LO and VCO.
		/// </summary>
		/// <param name="IsOn">49.6GHz switch On if true.</param>
		public void VCOChannelSW1On_Off(bool IsOn)
		{
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF._49_6GSW1,Convert.ToInt32(IsOn));
			mSrcReg.Apply();
		}

		/// <summary>
		/// Control RFIO Unit 49.6GHz frequency plan for LO and VCO.
		/// </summary>
		/// <param name="IsOn">49.6GHz switch On if true.</param>
		public void VCOChannelSW2On_Off(bool IsOn)
		{
			// This latch is written inverted, so switching on writes 0.
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF._49_6GSW2,Convert.ToInt32(!IsOn));
			mSrcReg.Apply();
		}

		/// <summary>
		/// '''Control RFIO Unit MAX4718 switch as on or off.
		/// </summary>
		/// <param name="IsOn">PLL switch On if true.</param>
		public void VCOPLLOn_Off(bool IsOn)
		{
			// Inverted latch: PLL on writes 0 to VcoUnCon.
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.VcoUnCon,Convert.ToInt32(!IsOn));
			mSrcReg.Apply();
		}
		/// <summary>
		/// Control RFIO Unit LT5021 3rd floor switch as on or off .
		/// </summary>
		/// <param name="IsOn">PLL switch On if true.</param>
		public void VCOPLLPwrOn_Off(bool IsOn)
		{
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.PllPwrEn, Convert.ToInt32(IsOn));
			mSrcReg.Apply();
		}
		/// <summary>
		/// Control RFIO Unit LT5004 third floor switch as on or off .
		/// </summary>
		/// <param name="IsOn">PLL switch On if true.</param>
		public void VCOPwrOn_Off(bool IsOn)
		{
			// Inverted latch: VCO power on writes 0 to LoPwrEn, while PLL power in VCOPLLPwrOn_Off
			// is written directly.
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.LoPwrEn,Convert.ToInt32(!IsOn));
			mSrcReg.Apply();
		}
		#endregion
		//*********************************************
		#region Set Source ports
		//********************************************
		/// <summary>
		/// Half downlink operation from RFIO Page2.
		/// </summary>
		public void Set_Half_DnLink_2(bool IsHiPwr)
		{
			// The port diode is turned off before the power-path diodes change and turned back on
			// afterwards. The diode being switched off is applied before the other is switched on.
			Source_Port_Selection_Sw_U10(SrcPortSel.HD);
			PB_Diode_SRC_RFIO2Port_EN(false);
			if(IsHiPwr)
			{
				PB_Diode_Src_RFIO2LOPwr_EN(false);
				PB_Diode_SRC_RFIO2HIPwr_EN(true);
			}
			else
			{
				PB_Diode_SRC_RFIO2HIPwr_EN(false);
				PB_Diode_Src_RFIO2LOPwr_EN(true);
			}
			PB_Diode_SRC_RFIO2Port_EN(true);
			SourceRFIO1_En(false);
		}

		/// <summary>
		/// Set Tx Port in enum for debugboard.
		/// </summary>
		/// <param name="EnumTxPath">Source Tx path as SrcTxPath value.</param>
		public void Set_TxPort(int EnumTxPath)
		{
			bool IsLPDiode;
			bool IsHPDiode;
			bool IsThruDiode;
			// An unrecognized path value turns all three RFIO1 diodes off but still enables the
			// RFIO1 port.
			Source_Port_Selection_Sw_U10(SrcPortSel.Tx);
			SrcTxPath mEnumTxPath=(SrcTxPath)EnumTxPath;
			if(mEnumTxPath==SrcTxPath.HiPower)
			{
				IsLPDiode=false;
				IsHPDiode=true;
				IsThruDiode=false;
			}
			else if(mEnumTxPath==SrcTxPath.Thru)
			{
				IsLPDiode=false;
				IsHPDiode=false;
				IsThruDiode=true;
			}
			else if(mEnumTxPath==SrcTxPath.Att)
			{
				IsLPDiode=true;
				IsHPDiode=false;
				IsThruDiode=false;
			}
			else
			{
				IsLPDiode=false;
				IsHPDiode=false;
				IsThruDiode=false;
			}
			PB_Diode_Src_RFIO1LOPwr_EN (IsLPDiode);
			PB_Diode_SRC_RFIO1HIPwr_EN (IsHPDiode);
			PB_Diode_Src_RFIO1Thru_EN (IsThruDiode);
			PB_Diode_SRC_RFIO1Port_EN(true);
		}
		/// <summary>
		/// Turn On or Off RFIOs VCO.
		/// </summary>
		/// <param name="IsOn">VCO switch On.</param>
		public void SetVCOChannel(bool IsOn)
		{
			VCOChannelSW1On_Off(IsOn);
			VCOChannelSW2On_Off(IsOn);
		}

		/// <summary>'
		/// Turn on RFIO2 Receiver port.
		/// For Cannon25 DuplexKit opt412 only RFIO2.
		/// </summary>
		/// <param name="IsEnable">Receiver is enable.</param>
		public void Rec_RFIO2_En(bool IsEnable)
		{
			int Rec_RFIO2_En;
			if(IsEnable)
			{
				Rec_RFIO2_En=1;
			}
			else
			{
				Rec_RFIO2_En=0;
			}
			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.RecRfio2En,Rec_RFIO2_En);
			mRcvReg.Apply();
		}

		//UU100 Rec port path select(Hp/Hd/GND)(MAX4651)
		//SW201 = Rxport-Hd-Gnd(MAX7306); SW304 = Rxport-Hd-Gnd(MAX7307)
		/// <summary>
		/// Select RFIO Unit Source Port path,
		/// DebugBoard (U10 MAX4651 U22 MAX7306) switch control.
		/// </summary>
		/// <param name="EnumULPorts">Receive port enum.</param>
		public void Set_UpLinks_Sw_U20(System.Enum	EnumULPorts)
		{
			int mPath1=0;
			int mPath2=0;
			RcvPortSel mEnumULPorts;
			// A RcvPortSel value outside the listed cases leaves both bits 0, the same as GND.
			mEnumULPorts=(RcvPortSel)EnumULPorts;
			switch	(mEnumULPorts)
			{
				case RcvPortSel.Rx:
					mPath1	=	1;
					mPath2	=	1;
					break;
				case RcvPortSel.GND:
					mPath1	=	0;
					mPath2	=	0;
					break;
				case RcvPortSel.HD:
					mPath1	=	0;
					mPath2	=	1;
					break;
			}

			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.RecPathSel1,mPath1);
			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.RecPathSel2,mPath2);
			mRcvReg.Apply();
		}
		/// <summary>
		/// Control RFIO Unit Debugboard LM2678 pin as on or off.
		/// </summary>
		/// <param name="IsLimitAmpOn">Limiting Amplifier On if true.</param>
		public void Limiting_Amp_OnOff(bool IsLimitAmpOn)
		{
			int mIsLimitAmpOn;
			if(IsLimitAmpOn)
			{
				mIsLimitAmpOn=1;
			}
			else
			{
				mIsLimitAmpOn=0;
			}
			// Writes the RecLoopbackEn bit, separate from the RecLoopbackEn2 bit that
			// Src_LOOPBACK_EN writes.
			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.RecLoopbackEn,mIsLimitAmpOn);
			mRcvReg.Apply();
		}
		/// <summary>
		/// Control RFIO Unit Debugboard Uplink PreAmplifier Switch as on or off.
		/// For Cannon25 DuplexKit opt412 only RFIO2 or in GUI.
		/// </summary>
		/// <param name="IsULPAOn">PA switch On if true.</param>
		public void Set_UpLink_PA_On_Off(bool IsULPAOn)
		{
			int IsUL_PA_On;
			if(IsULPAOn)
			{
				IsUL_PA_On	=	1;
			}
			else
			{
				IsUL_PA_On	=	0;
			}
			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.RecPreampEn,IsUL_PA_On);
			mRcvReg.Apply();
		}
		/// <summary>
		/// Control RFIO Unit Debugboard Uplink Rec Attenuator.
		/// </summary>
		/// <param name="Att710Value">Receive attenuator value.</param>
		public void Set_Rec_Attn(int Att710Value)
		{
			// The value goes to the latch unconverted, unlike the two source attenuators, which
			// are split into separate bits.
			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.RecRfAtten,Att710Value);
			mRcvReg.Apply();
		}
		#endregion
		//**************************************************
		#region Diode pin switch
		//*************************************************
		/// <summary>
		/// Control the Cannon25 debugboard RFIO Unit Rec RFIO2 Diode.
		/// </summary>
		/// <param name="IsRFIO2PinDiodeEn">RL200 is On if true.</param>
		public void PB_Diode_REC_RFIO2Pin_EN(bool IsRFIO2PinDiodeEn)
		{
			int mPB_Diode_REC_RFIO2Pin_EN;

			if(IsRFIO2PinDiodeEn)
			{
				mPB_Diode_REC_RFIO2Pin_EN	=	1;
			}
			else
			{
				mPB_Diode_REC_RFIO2Pin_EN	=	0;
			}
			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.RecRfio2PinEn,mPB_Diode_REC_RFIO2Pin_EN);
			mRcvReg.Apply();
		}

		/// <summary>
		/// set the Cannon25 debugboard Switch module through Path.
		/// </summary>
		/// <param name="IsThruPath">Through path is selected if true.</param>
		public void SwitchNF_ThruPath(bool IsThruPath)
		{
			int NF7=0;
			int NF70=0;

			if(IsThruPath)
			{
				NF7=0;
				NF70=1;
			}
			else
			{
				NF7=1;
				NF70=0;
			}

			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF7,NF7);
			mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF70,NF70);
			mRcvReg.Apply();
		}
		//**************************
		// Rec Path selection
		//*************************

		/// <summary>
		/// SW309 SW202 of RFIO Unit Debugboard.
		/// </summary>
		/// <param name="iPath">Enum path value.</param>
		public void SetSW309SW302(System.Enum iPath)
		{
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)iPath;
			bool flag=true;
			int NF5=0;
			int NF6=0;
			int NF50=0;
			int NF60=0;

			switch (Path)
			{
				case RFIO_RegDefs.RcvNFPath.NF1620_1820:
				case RFIO_RegDefs.RcvNFPath.NF2500_2700:
					NF5=1;
					NF6=0;
					NF50=0;
					NF60=0;
					break;

				case RFIO_RegDefs.RcvNFPath.NF1425_1560:
				case RFIO_RegDefs.RcvNFPath.NF1820_2030:
				case RFIO_RegDefs.RcvNFPath.NF2100_2200:
				case RFIO_RegDefs.RcvNFPath.NF2300_2500:
					NF5=1;
					NF6=1;
					NF50=0;
					NF60=1;
					break;

				case RFIO_RegDefs.RcvNFPath.NF3400_3620:
				case RFIO_RegDefs.RcvNFPath.NF4900_5150:
				case RFIO_RegDefs.RcvNFPath.NF5150_5400:
				case RFIO_RegDefs.RcvNFPath.NF5400_5650:
					NF5=0;
					NF6=0;
					NF50=1;
					NF60=1;
					break;

				case RFIO_RegDefs.RcvNFPath.Thru:
					NF5=0;
					NF6=1;
					NF50=1;
					NF60=0;
					break;

				default:
					flag=false;
					break;
			}
			// When the path has no case, nothing is latched or applied, so the switches keep their
			// previous state.
			if(flag)
			{
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF5,NF5);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF6,NF6);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF50,NF50);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF60,NF60);
				mRcvReg.Apply();
			}
		}
		/// <summary>
		/// SW304 SW307 of RFIO Unit Debugboard.
		/// </summary>
		/// <param name="iPath">Enum path value.</param>
		public void SetSW304SW307(System.Enum iPath)
		{
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)iPath;
			bool flag=true;
			int NF3=0;
			int NF4=0;
			int NF30=0;
			int NF40=0;
			switch (Path)
			{
				case RFIO_RegDefs.RcvNFPath.NF3400_3620:
					NF3=1;
					NF4=1;
					NF30=0;
					NF40=1;
					break;
				case RFIO_RegDefs.RcvNFPath.NF4900_5150:
					NF3=0;
					NF4=1;
					NF30=1;
					NF40=1;
					break;
				case RFIO_RegDefs.RcvNFPath.NF5150_5400:
					NF3=1;
					NF4=0;
					NF30=0;
					NF40=0;
					break;
				case RFIO_RegDefs.RcvNFPath.NF5400_5650:
					NF3=0;
					NF4=0;
					NF30=1;
					NF40=0;
					break;
				default:
					flag=false;
					break;
			}
			if(flag)
			{
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF3,NF3);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF4,NF4);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF30,NF30);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF40,NF40);
				mRcvReg.Apply();
			}
		}
		/// <summary>
		/// SW303 SW306 SW401 of RFIO Unit Debugboard.
		/// </summary>
		/// <param name="iPath">Enum path value.</param>
		public void SetSW303SW306(System.Enum iPath)
		{
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)iPath;
			bool flag=true;
			int NF8=0;
			int NF80=0;
			switch (Path)
			{
				case RFIO_RegDefs.RcvNFPath.NF2500_2700:
					NF8=0;
					NF80=1;
					break;
				case RFIO_RegDefs.RcvNFPath.NF1620_1820:
					NF8=1;
					NF80=0;
					break;
				default:
					flag=false;
					break;
			}
			if(flag)
			{
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF8,NF8);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF80,NF80);
				mRcvReg.Apply();
			}
		}
		/// <summary>
		/// SW305 SW308 SW402 of RFIO Unit Debugboard.
		/// </summary>
		/// <param name="iPath">Enum path value.</param>
		public void SetSW305SW308(System.Enum iPath)
		{
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)iPath;
			bool flag=true;
			int NF1=0;
			int NF2=0;
			int NF10=0;
			int NF20=0;
			switch (Path)
			{
				case RFIO_RegDefs.RcvNFPath.NF1820_2030:
					NF1=0;
					NF2=0;
					NF10=1;
					NF20=0;
					break;
				case RFIO_RegDefs.RcvNFPath.NF2100_2200:
					NF1=0;
					NF2=1;
					NF10=1;
					NF20=1;
					break;
				case RFIO_RegDefs.RcvNFPath.NF1425_1560:
					NF1=1;
					NF2=0;
					NF10=0;
					NF20=0;
					break;
				case RFIO_RegDefs.RcvNFPath.NF2300_2500:
					NF1=1;
					NF2=1;
					NF10=0;
					NF20=1;
					break;
				default:
					flag=false;
					break;
			}
			if(flag)
			{
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF1,NF1);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF2,NF2);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF10,NF10);
				mRcvReg.SetLatch(RFIO_RegDefs.RfioRcvControlBF.NF20,NF20);
				mRcvReg.Apply();
			}
		}
		/// <summary>
		/// Set SW309 SW302 Path by frequency
		/// </summary>
		/// <param name="Freq">Frequency.</param>
		public void SetSW309SW302(double Freq)
		{
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)GetNFPath(Freq);
			SetSW309SW302(Path);
		}

		/// <summary>
		/// Set SW304 SW307 Path by frequency
		/// </summary>
		/// <param name="Freq">Frequency.</param>
		public void SetSW304SW307(double Freq)
		{
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)GetNFPath(Freq);
			SetSW304SW307(Path);
		}
		/// <summary>
		///  Set SW303 SW306 Path by frequency
		///  </summary>
		///  <param name="Freq">Frequency.</param>
		public void SetSW303SW306(double Freq)
		{
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)GetNFPath(Freq);
			SetSW303SW306(Path);
		}
		/// <summary>
		/// Set SW305 SW308	Path by frequency
		/// </summary>
		/// <param name="Freq">Frequency.</param>
		public void SetSW305SW308(double Freq)
		{
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)GetNFPath(Freq);
			SetSW305SW308(Path);
		}
		/// <summary>
		/// Get NF path enum by Frequency.
		/// </summary>
		/// <param name="Freq">Frequency.</param>
		/// <returns>NF path enum value.</returns>
		public System.Enum GetNFPath(double Freq)
		{
			System.Enum Path=null;
			// Each band excludes its lower edge and includes its upper edge. For example 1820 maps
			// to NF1620_1820 and 1820.5 to NF1820_2030. Gaps such as 1560 to 1620, and anything at
			// or below 1425 or above 5650, fall through to Thru.
			if(Freq>1425&&Freq<=1560)
				Path=RFIO_RegDefs.RcvNFPath.NF1425_1560;
				
			else if(Freq>1620&&Freq<=1820)
				Path=RFIO_RegDefs.RcvNFPath.NF1620_1820;
				
			else if(Freq>1820&&Freq<=2030)
				Path=RFIO_RegDefs.RcvNFPath.NF1820_2030;
				
			else if(Freq>2100&&Freq<=2200)
				Path=RFIO_RegDefs.RcvNFPath.NF2100_2200;
				
			else if(Freq>2300&&Freq<=2500)
				Path=RFIO_RegDefs.RcvNFPath.NF2300_2500;
				
			else if(Freq>2500&&Freq<=2700)
				Path=RFIO_RegDefs.RcvNFPath.NF2500_2700;
				
			else if(Freq>3400&&Freq<=3620)
				Path=RFIO_RegDefs.RcvNFPath.NF3400_3620;
				
			else if(Freq>4900&&Freq<=5150)
				Path=RFIO_RegDefs.RcvNFPath.NF4900_5150;
				
			else if(Freq>5150&&Freq<=5400)
				Path=RFIO_RegDefs.RcvNFPath.NF5150_5400;
				
			else if(Freq>5400&&Freq<=5650)
				Path=RFIO_RegDefs.RcvNFPath.NF5400_5650;
				
			else
				Path=RFIO_RegDefs.RcvNFPath.Thru;

			return Path;
		}
		/// <summary>
		/// Get NF path string by Frequency.
		/// </summary>
		/// <param name="Freq">Frequency.</param>
		/// <param name="Isstring">Selects the overload that returns the path name.</param>
		/// <returns>Name of the NF path.</returns>
		public string GetNFPath(double Freq,bool Isstring)
		{
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)GetNFPath(Freq);
			// Returns the enum member name, which NFChannelSel(string) accepts back.
			return Enum.GetName(typeof(RFIO_RegDefs.RcvNFPath),Path);
		}
		/// <summary>
		/// Set SW309 SW202, SW303 SW306, SW304 SW307, SW305 SW308 Path by frequency
		/// </summary>
		/// <param name="Freq">Frequency.</param>
		public void NFChannelSel(double Freq)
		{
			// Each setter ignores paths it has no case for and leaves those switches unchanged.
			// For Thru, only SW309/SW302 is rewritten.
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)GetNFPath(Freq);
			SetSW309SW302(Path);
			SetSW303SW306(Path);
			SetSW304SW307(Path);
			SetSW305SW308(Path);
		}
		/// <summary>
		/// Set SW309 SW202, SW303 SW306, SW304 SW307, SW305 SW308 Path by path name
		/// </summary>
		/// <param name="sPath">Name of the NF path.</param>
		public void NFChannelSel(string sPath)
		{
			// Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
			// not defined.
			RFIO_RegDefs.RcvNFPath Path=(RFIO_RegDefs.RcvNFPath)System.Enum.Parse(typeof(RFIO_RegDefs.RcvNFPath),sPath);
			SetSW309SW302(Path);
			SetSW303SW306(Path);
			SetSW304SW307(Path);
			SetSW305SW308(Path);
		}
		/// <summary>
		/// Receivers setting for MAW
		/// </summary>
		public void SetRxPort()
		{
			Rec_RFIO2_En(true);
			Set_UpLinks_Sw_U20(RcvPortSel.Rx);
			// The receive attenuator value 2 is written to the latch as is.
			Set_Rec_Attn(2);
		}
		/// <summary>
		/// Half uplink operation from RFIO Page2
		/// </summary>
		public void Set_Half_UpLink_2()
		{
			
			PB_Diode_SRC_RFIO2HIPwr_EN(false);
			PB_Diode_Src_RFIO2LOPwr_EN(false);

			PB_Diode_REC_RFIO2Pin_EN(true);
			PB_Diode_SRC_RFIO2Port_EN(true);

			Set_UpLinks_Sw_U20(RcvPortSel.HD);
			Set_Rec_Attn(2);
		}

		/// <summary>
		/// Source path to release the internal loop.
		/// </summary>
		public void Source_LPB()
		{
			Src_LOOPBACK_EN(true);
			Limiting_Amp_OnOff(false);
			Set_First_Src_Attn(0);
			Set_Second_Src_Attn(0);
			Set_Rec_Attn(0);
		}
		#endregion
		//************************
		#region SourcePath
		//************************
		/// <summary>
		/// Control the Cannon25 debugboard RFIO Unit Source RFIO1 high power path.
		/// </summary>
		/// <param name="IsHiPwrEn">High Power switch is On if true.</param>
		public void PB_Diode_SRC_RFIO1HIPwr_EN(bool IsHiPwrEn)
		{
			int PB_Diode_SRC_RFIO1HIPwr_EN=0;
			if(IsHiPwrEn)
			{
				PB_Diode_SRC_RFIO1HIPwr_EN=1;
			}
			else
			{
				PB_Diode_SRC_RFIO1HIPwr_EN=0;
			}
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcRfio1HiPwrEn,PB_Diode_SRC_RFIO1HIPwr_EN);
			mSrcReg.Apply();
		}
		//----Source Diode PB200 control----

		/// <summary>
		/// Control the Cannon25 debugboard RFIO Unit Source RFIO1 Diode.
		/// _Diode_SRC_RFIO1HIPwr_EN(bool IsHiPwrEn);
		/// _Rfio1PortEn(bool IsRFIO1PortEn);
		/// _Diode_Src_RFIO1LOPwr_EN(bool IsLowPwrDiodeEn);
		/// _Diode_Src_RFIO1Thru_EN(bool IsThruEn);
		/// </summary>
		/// <param name="IsRFIO1PortEn">RFIO1 path switch is On if true.</param>
		public void PB_Diode_SRC_RFIO1Port_EN(bool IsRFIO1PortEn)
		{
			// Convert.ToInt16 of a bool gives 0 or 1, which is widened to int for the latch.
			int	mPB_Diode_SRC_RFIO1Port_EN=System.Convert.ToInt16(IsRFIO1PortEn);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcRfio1PortEn,mPB_Diode_SRC_RFIO1Port_EN);
			mSrcReg.Apply();
		}
		/// <summary>
		/// Control the Cannon25 debugboard RFIO Unit Source RFIO1 lower power path
		/// through the attenuator.
		/// </summary>
		/// <param name="IsLowPwrDiodeEn">Lower Power switch is On if true.</param>
		public void PB_Diode_Src_RFIO1LOPwr_EN(bool IsLowPwrDiodeEn)
		{
			int	mPB_Diode_Src_RFIO1LOPwr_EN;

			if(IsLowPwrDiodeEn)
			{
				mPB_Diode_Src_RFIO1LOPwr_EN	=	1;
			}
			else
			{
				mPB_Diode_Src_RFIO1LOPwr_EN	=	0;
			}
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcRfio1LoPwrEn,mPB_Diode_Src_RFIO1LOPwr_EN);
			mSrcReg.Apply();
		}

		/// <summary>
		/// Control the Cannon25 debugboard RFIO Unit Source RFIO1 through path.
		/// </summary>
		/// <param name="IsThruEn">RL300 On if true.</param>
		public void PB_Diode_Src_RFIO1Thru_EN(bool IsThruEn)
		{
			int	mPB_Diode_Src_RFIO1Thru_EN=System.Convert.ToInt16(IsThruEn);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcRfio1ThruEn,mPB_Diode_Src_RFIO1Thru_EN);
			mSrcReg.Apply();
		}
		/// <summary>
		/// Control the Cannon25 debugboard RFIO Unit Source RFIO2 high power path.
		/// </summary>
		/// <param name="IsHiPwrEn">High Power switch is On if true.</param>
		public void PB_Diode_SRC_RFIO2HIPwr_EN(bool IsHiPwrEn)
		{
			int	mPB_Diode_SRC_RFIO2HIPwr_EN=System.Convert.ToInt32(IsHiPwrEn);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcRfio2HiPwrEn,mPB_Diode_SRC_RFIO2HIPwr_EN);
			mSrcReg.Apply();
		}
		
		/// <summary>
		/// Control the Cannon25 debugboard RFIO Unit Source RFIO2 Diode.
		/// _Diode_SRC_RFIO2HIPwr_EN(bool IsHiPwrEn);
		/// _Rfio2PortEn(bool IsRFIO2PortEn);
		/// _Diode_Src_RFIO2LOPwr_EN(bool IsLowPwrDiodeEn);
		/// </summary>
		/// <param name="IsRFIO2PortEn">RFIO2 path switch is On if true.</param>
		public void PB_Diode_SRC_RFIO2Port_EN(bool IsRFIO2PortEn)
		{
			int	mPB_Diode_SRC_RFIO2Port_EN=System.Convert.ToInt16(IsRFIO2PortEn);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcRfio2PortEn,mPB_Diode_SRC_RFIO2Port_EN);
			mSrcReg.Apply();
		}
		/// <summary>
		/// Control the Cannon25 debugboard RFIO Unit Source RFIO2 lower power path
		/// through the attenuator.
		/// For Cannon25 option 402 only RFIO2.
		/// </summary>
		/// <param name="IsLowPwrDiodeEn">Lower Power switch is On if true.</param>
		public void PB_Diode_Src_RFIO2LOPwr_EN(bool IsLowPwrDiodeEn)
		{
			int	mPB_Diode_Src_RFIO2LOPwr_EN=System.Convert.ToInt16(IsLowPwrDiodeEn);
			mSrcReg.SetLatch(RFIO_RegDefs.RfioSrcControlBF.SrcRfio2LoPwrEn,mPB_Diode_Src_RFIO2LOPwr_EN);
			mSrcReg.Apply();
		}
		#endregion
		#region LO
		#region LO WRITE
		/// <summary>
		/// Write the default register settings to the LO synthesizer.
		/// </summary>
		public void LO1_Write()
		{

			// Register words written as they stand, one per synthesizer write.
			string[] strUU204LOData =
				new string[]{"02000004","04000004","0a00000a","0c401694","0e00029a","10037dfe",
								"13727ffe","1400440a","160f00e2","18000000","1e000102","06000088",
								"08000000"};
			foreach (string  strSinglePara in strUU204LOData)
			{
				// Each hex word is parsed and sent on its own Apply, in array order.
				mLOReg.mDatum=Convert.ToInt32(strSinglePara,16);
				mLOReg.Apply();
			}
		}

		/// <summary>
		/// Set the LO1 output frequency registers from LO1_value.
		/// </summary>
		public void LO1_Output_set()
		{
			double dbLO1_frequency=(double)LO1_value[0];
			double dbLO_SourceFreq=(double)LO1_value[1];
			int	iLO1_prescaler=(int)LO1_value[2];
			// B is the integer part of frequency*prescaler/source, truncated toward zero. For
			// 3400*2/100 it is 68; for 3425 it is (int)68.5 = 68.
			int uiBVal =(int)(dbLO1_frequency*iLO1_prescaler/dbLO_SourceFreq);//取整
			// A is the fractional remainder scaled by 2^24 and rounded with +0.5. With the
			// defaults (3400, 100, 2), B is 68 and the remainder is 3400 - 100*68/2 = 0, so A is
			// 0. For 3425, B is still 68 and A = 16777216*2*25/100 = 8388608.
			int uiAVal =(int)(16777216*iLO1_prescaler* (dbLO1_frequency -dbLO_SourceFreq *uiBVal/iLO1_prescaler)/dbLO_SourceFreq+0.5);//取整
			string[] strArrLO1_DataSet=new string[2];
			strArrLO1_DataSet[0] =ComLODataHMC(LO_WRITE,3,uiBVal);
			strArrLO1_DataSet[1] =ComLODataHMC(LO_WRITE,4,uiAVal);
			for(int iLoopCounter=0;iLoopCounter<strArrLO1_DataSet.Length;iLoopCounter++)
			{
				mLOReg.mDatum=	Convert.ToInt32(strArrLO1_DataSet[iLoopCounter],16);
				mLOReg.Apply();
			}
		}

		/// <summary>
		/// Set the LO1 reference divider register from the prescaler value.
		/// </summary>
		public void LO1_R_Register_set()
		{
			int LO1_prescaler=(int)LO1_value[2];
			string strLO1_RResolution="";
			strLO1_RResolution=ComLODataHMC(LO_WRITE,2,LO1_prescaler);
			mLOReg.mDatum=	Convert.ToInt32(strLO1_RResolution,16);
			mLOReg.Apply();
		}

		/// <summary>
		/// Set the LO1 charge pump register from LO1_value.
		/// </summary>
		public void LO1_ChargePump_set()
		{
			int iPumpCurrent=(int)LO1_value[3];
			int iDownCurrent=(int)LO1_value[4];

			int iChargePumpSetting=0x400000;
			string mstrLO1_ChargePump="";
			int iTristate=iPumpCurrent;//Timmer pump and sink current
			// Pump current goes in from bit 7 and, through iTristate, into the low bits as well. A
			// value above 127 overlaps the next field.
			iChargePumpSetting=iChargePumpSetting|(iPumpCurrent<<7);
			iChargePumpSetting=iChargePumpSetting|(iTristate);
			int iTristate2=100;
			// The fixed 100 shifted left by 14 is 0x190000.
			iChargePumpSetting=iChargePumpSetting|(iTristate2<<14);
			// With the defaults (pump 127, down 0) the setting is 0x400000 | 0x3F80 | 0x7F |
			// 0x190000 = 0x593FFF. The word sent for register 9 is then 0x12B27FFE.
			iChargePumpSetting=iChargePumpSetting|(iDownCurrent<<23);
			mstrLO1_ChargePump=ComLODataHMC(LO_WRITE,9,iChargePumpSetting);
			// Parsed as Int64 here, while the other LO writes parse as Int32.
			mLOReg.mDatum=	Convert.ToInt64(mstrLO1_ChargePump,16);
			mLOReg.Apply();
		}

		#region 封装pll函数
		/// <summary>
		/// Compose an LO register word as a hexadecimal string.
		/// </summary>
		/// <param name="ReadorWrite">Read or write flag.</param>
		/// <param name="LO_Address">Register address.</param>
		/// <param name="Data">Register data.</param>
		/// <returns>Register word in hexadecimal.</returns>
		private string ComLODataHMC(int ReadorWrite,int LO_Address,int Data)
		{
			int iTemp =0;
			int RetValue=0;
			// Word layout is bit 31 read/write, bits 25 and up address, bits 1 to 24 data, bit 0
			// always 0. Data must stay below 2^24 or it spills into the address bits. For example
			// ComLODataHMC(0, 3, 68) gives 0x06000088.
			RetValue=(ReadorWrite<<31)| (LO_Address<<25)| (Data<<1)| (iTemp);
			// Hex digits come without leading zeros. A word with bit 31 set comes out as eight
			// digits, which Convert.ToInt32 parses back to the same negative int.
			string strRetValue=	Convert.ToString(RetValue,16);
			return	strRetValue;
		}
		#endregion
		#endregion
		#endregion
		
	}
}
