/*
 * Drives a height mast through text commands sent with WriteSafe, with heights in centimetres. The
 * constructor publishes an XML parameter description. InitDevice reads the height limits and speed
 * from it, loads them into the device and moves the mast to the lower limit. StartMeasurement sets
 * the speed and moves to the HeightScan height. moveToHeight sends the move and either polls until
 * the mast arrives or stalls, or returns at once and leaves isMastMoving to poll. The mastMoving,
 * mastTarget, lastPolled and interrupted fields are shared by moveToHeight, isMastMoving and
 * Interrupt.
 */
using System;
using System.Linq;
using System.Text;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.DeiselMast
{
[Driver]

public class DeiselMast : MastDriver
{
    /// <summary>
    /// Holds the last HeightScan height taken in StartMeasurement; it is written there and not read
    /// anywhere else in this class.
    /// </summary>
    private int height;

    #region "Constructor"

    public DeiselMast()
        : base()
    {
        version = "1.2";

        name = "Deisel Mast";

        // The Value elements are the defaults: IEC 1, LowerHeight 100 cm, UpperHeight 400 cm,
        // HeightScan 10 cm and Speed 5. InitDevice and StartMeasurement look up LowerHeight,
        // UpperHeight, Speed and HeightScan by these exact element names.
        deviceDescription =
                                    @"<Devicedescription>
                                      <Parameters>
                                        <IEC>
                                          <Values customval='false'>
                                            <Val>1</Val>
                                            <Val>2</Val>
                                            <Val>3</Val>
                                            <Val>4</Val>
                                            <Val>5</Val>
                                            <Val>6</Val>
                                            <Val>7</Val>
                                            <Val>8</Val>
                                            <Val>9</Val>
                                            <Val>10</Val>
                                            <Val>11</Val>
                                            <Val>12</Val>
                                            <Val>13</Val>
                                            <Val>14</Val>
                                            <Val>15</Val>
                                            <Val>16</Val>
                                            <Val>17</Val>
                                            <Val>18</Val>
                                            <Val>19</Val>
                                            <Val>20</Val>
                                            <Val>21</Val>
                                            <Val>22</Val>
                                            <Val>23</Val>
                                            <Val>24</Val>
                                            <Val>25</Val>
                                            <Val>26</Val>
                                            <Val>27</Val>
                                            <Val>28</Val>
                                            <Val>29</Val>
                                            <Val>30</Val>
                                          </Values>
                                          <Value>1</Value>
                                        </IEC>
                                        <CustomCommand >
                                          <Value></Value>
                                        </CustomCommand>
                                        <LowerHeight unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>100</Val>
                                          </Values>
                                          <Value>100</Value>
                                        </LowerHeight>
                                        <UpperHeight unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>200</Val>
                                            <Val>300</Val>
                                            <Val>400</Val>
                                          </Values>
                                          <Value>400</Value>
                                        </UpperHeight>
                                        <HeightScan unit='cm' type='System.Int32'>
                                          <Values customval='true'>
                                            <Val>5</Val>
                                            <Val>10</Val>
                                            <Val>15</Val>
                                            <Val>20</Val>
                                            <Val>50</Val>
                                            <Val>100</Val>
                                            <Val>ParameterFile</Val>
                                          </Values>
                                          <Value>10</Value>
                                        </HeightScan>
                                        <Speed type='System.Int32'>
                                          <Values customval='false'>
                                            <Val>1</Val>
                                            <Val>2</Val>
                                            <Val>3</Val>
                                            <Val>4</Val>
                                            <Val>5</Val>
                                            <Val>6</Val>
                                            <Val>7</Val>
                                            <Val>8</Val>
                                          </Values>
                                          <Value>5</Value>
                                        </Speed>
                                        <MovementPrecision unit='cm' type='System.Int32'>
                                          <Value>5</Value>
                                        </MovementPrecision>
                                      </Parameters>
                                      <DeviceInfo>
                                        <Manufacturer>
                                          <Value>Deisel</Value>
                                        </Manufacturer>
                                        <Model>
                                          <Value>Deisel</Value>
                                        </Model>
                                        <Type>
                                          <Value>Mast</Value>
                                        </Type>
                                        <Interface editable='false'>  
                                            <Value>GPIB</Value>
                                        </Interface>
                                      </DeviceInfo>
                                    </Devicedescription>";
    }

    #endregion

    #region "Commands"
    ///<summary>
    ///Reads the devices identity query response.
    ///</summary>
    ///<param name="card">CommInterface. An active device communication interface.</param>
    protected override DeviceInfo QueryIDN(ICommunication card)
    {
        card.Write("*IDN?");
        // The read result is kept as given, including any line terminator, so the comparison below
        // sees the raw reply.
        string res = card.ReadString(false); ;

        // Only this exact reply, with its trailing newline, fills in the manufacturer and model.
        // Any other reply gives a DeviceInfo carrying only IDNResponse.
        if (res == "E - S\n")
            return new DeviceInfo()
                       {
                           IDNResponse = res,
                           Manufacturer = "Deisel",
                           Model = "Deisel",
                           SerialNo = "",
                           Version = ""
                       };
        else
            return new DeviceInfo() { IDNResponse = res };

    }

    public override void InitDevice(Measurement.Settings.DeviceDescriptionWrapper parameters)
    {
        //Read parameter from xml

        string LowerLimit = Utils.ReadParameterValue(parameters, "LowerHeight");
        // The parameter strings go into the commands unchanged, so LowerHeight 100 produces "LD
        // 100 CM LL".
        string UpperLimit = Utils.ReadParameterValue(parameters, "UpperHeight");
        string Speed = Utils.ReadParameterValue(parameters, "Speed");

        //Execute Commands

        WriteSafe("LD 0 DV");
        // The limits and speed are loaded before the first move, so MoveMast below runs with the
        // new settings.
        WriteSafe("LD " + LowerLimit + " CM LL");
        WriteSafe("LD " + UpperLimit + " CM UL");
        WriteSafe("LD " + Speed + " CM SP");
        // Convert.ToInt16 throws if LowerHeight is not numeric or lies outside the Int16 range.
        MoveMast(Convert.ToInt16(LowerLimit), false);

    }

    protected override void StartMeasurement(DeviceDescriptionWrapper commands)
    {
        Daltalix.Measurement.Settings.SettingsParameterWrapper param = null;

        string Speed;

        // A null description leaves the speed and position unchanged.
        if (commands == null)
        {
            return;
        }

        Speed = Utils.ReadParameterValue(commands, "Speed");
        // "!N/A!" is the value compared against to skip the speed command, so the device keeps its
        // current speed.
        if (!Speed.Equals("!N/A!"))
        {
            WriteSafe("LD " + Speed + " CM SP");
        }

        param = commands.GetParameter("HeightScan");

        if (param != null)
        {
            // The cast unboxes, so ConvertedValue must hold a boxed int or an InvalidCastException
            // is thrown.
            height = (int)param.ConvertedValue;

            param = commands.GetParameter("NoWait");

            // The string comparison is case-sensitive against bool.TrueString ("True"). Any other
            // value, or a missing NoWait parameter, takes the second MoveMast call.
            if ((param != null) && param.Value.Equals(bool.TrueString))
            {
                MoveMast(height, true);
            }
            else
            {
                MoveMast(height);
            }
        }

    }

    /// <summary>
    /// These fields are volatile so that writes made by Interrupt on another thread are seen by the
    /// polling loop and by isMastMoving.
    /// </summary>
    volatile bool mastMoving; 
    private volatile bool interrupted;
    private int mastTarget, lastPolled;
    protected override void moveToHeight(int targetHeight, bool nowaitforstop)
    {
        int readHeight = 0;

        // The state is reset before the move command is sent. This lets isMastMoving compare
        // against the new target, and the Int32.MinValue in lastPolled cannot match a first real
        // reading.
        interrupted = false;
        mastTarget = targetHeight;
        lastPolled = Int32.MinValue;

        //Execute Commands
        WriteSafe("LD " + targetHeight + " CM NP BU GO");

        // In the no-wait case this flag stays true until isMastMoving or Interrupt clears it.
        mastMoving = true; 

        if (!nowaitforstop)
        {
            // Once the check below has run, lastlastposition holds the previous reading and
            // lastpositon the one before it.
            int lastpositon = Int32.MinValue, lastlastposition = Int32.MinValue;

            do
            {
                System.Threading.Thread.Sleep(1500);

                // An interrupt is noticed only after the current 1.5 s sleep, and mastMoving is
                // left to Interrupt to clear.
                if (interrupted)
                    break;

                readHeight = ReadMastHeight();

                // A stall is three equal readings in a row. For example, readings 150, 150, 150
                // resend the move command, wait 1.5 s and leave the loop without reaching the
                // target. Because of the Int32.MinValue start, at least three readings (about 4.5
                // s) are needed before a stall can be detected.
                if (lastlastposition == lastpositon && lastpositon == readHeight)
                {
                    WriteSafe("LD " + targetHeight + " CM NP BU GO");
                    System.Threading.Thread.Sleep(1500);

                    break;
                }

                lastpositon = lastlastposition;
                lastlastposition = readHeight;
            } while (readHeight != targetHeight);
            mastMoving = false;
        }

    }

    /// <summary>
    /// Polls the height only while a move is flagged. The move counts as finished when the reading
    /// equals the target or equals the previous poll. With target 300, polls of 250 and then 250
    /// report moving, then stopped.
    /// </summary>
    protected override bool isMastMoving()
    {
        if (mastMoving)
        {
            int current = ReadMastHeight();
            mastMoving = current != mastTarget && current != lastPolled;
            lastPolled = current;
        }
        return mastMoving; 
    }

    /// <summary>
    /// The reply to "CP" is decoded as ASCII and parsed as a whole number. int.Parse allows
    /// surrounding whitespace such as a trailing newline, but throws FormatException on any other
    /// text.
    /// </summary>
    protected override int ReadMastHeight()
    {
        //Execute Commands

        WriteSafe("CP");

        //Process Response of Command
        byte[] res = Read(1024);
        var responseString = new ASCIIEncoding().GetString(res);

        return int.Parse(responseString);
    }

    public override void Interrupt()
    {
        // The flag is set before "ST" is sent so that a waiting moveToHeight loop exits on its
        // next check.
        interrupted = true;
        WriteSafe("ST");
        // Clearing this flag makes isMastMoving report false without reading the height.
        mastMoving = false;
        Console.WriteLine("DeiselMast: Measurement Interrupted!");
    }
    #endregion
}
}
