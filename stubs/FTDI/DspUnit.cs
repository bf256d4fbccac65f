// Simulates the DSP unit behind the FTDI driver stand-in (there is no hardware here).
// Attached from the environment when the driver first looks: DSP_UNIT names the model (DM-810, DM-608, D-4.800, D-6.1200,
// D-5.1300; unset = no unit), DSP_PIN (default 1234), DSP_FIRMWARE (default v1.00; "corrupt" = a failed earlier update,
// the unit then answers the reset with 0xA1 instead of 0x80). Tests read and set the public fields.
//
// Wire: each frame is a length byte then that many bytes; a length of 255 means the message goes on in the next frame
// (so long messages such as the presets data fit). The app's messages are a command byte and its payload; each reply
// of the unit ends in one closing byte (0) after its payload, as the app's parser expects.
//
// It keeps live settings, 4 memories and the current preset; a setting command changes the live settings and is
// acknowledged, store copies the live settings into a memory, recall / change preset loads one. After the app says it
// is online the unit sends a status frame every few reads of the driver.
//
// Firmware: CMD_APP_UPDATE_FIRMWARE (31) with the image size (4 bytes, low first) is acknowledged; the next that many
// bytes the app sends are the image. The unit then takes as its new version the first "v<digits>.<digits>" text found
// in the image (so a test image named DM-810_TIVA_v1.29.bin holds the text "v1.29"); an image without one leaves the
// unit "corrupt". It then resets and waits for the app to reconnect.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace FTD2XX_NET
{
    /// <summary>What one memory holds (and the live settings): the bytes as the app sends them, per channel.</summary>
    public class DspSettings
    {
        public byte[] inputGain = new byte[5], inputMute = new byte[5], input180Left = new byte[5], input180Right = new byte[5];
        public ushort[] inputDelayLeft = new ushort[5], inputDelayRight = new ushort[5];
        public byte[] levelLeft = new byte[6], levelRight = new byte[6], muteLeft = new byte[6], muteRight = new byte[6];
        public ushort[] delayLeft = new ushort[6], delayRight = new ushort[6];
        public byte[] output180Left = new byte[6], output180Right = new byte[6];
        public byte[,] summing = new byte[6, 5];
        public byte[] acr3 = new byte[6], mono = new byte[6], lowSlope = new byte[6], highSlope = new byte[6];
        public ushort[] lowFreq = new ushort[6], highFreq = new ushort[6];
        public byte[] accubassThres = new byte[6], accubassLevel = new byte[6], accubassBypass = new byte[6];
        public byte[,] eqLeft = new byte[6, 30], eqRight = new byte[6, 30];
        public byte[] eqLinkState = new byte[6], eqBypass = new byte[6], adsRoutingLeft = new byte[6], adsRoutingRight = new byte[6];
        public byte[] links = new byte[3];

        public DspSettings()
        {
            for (int ch = 0; ch < 6; ch++)
            {
                if (ch < 5)
                {
                    inputGain[ch] = 159; // 0 dB
                }
                levelLeft[ch] = levelRight[ch] = 255; // 0 dB
                lowSlope[ch] = highSlope[ch] = 24;
                lowFreq[ch] = 20;
                highFreq[ch] = 20000;
                eqLinkState[ch] = 1;
                for (int band = 0; band < 30; band++)
                {
                    eqLeft[ch, band] = eqRight[ch, band] = 127; // 0 dB
                }
            }
        }

        public DspSettings Copy()
        {
            DspSettings copy = new DspSettings();
            foreach (FieldInfo field in typeof(DspSettings).GetFields())
            {
                field.SetValue(copy, ((Array)field.GetValue(this)).Clone());
            }
            return copy;
        }
    }

    public class DspUnit
    {
        const byte RECEIVED_SUCCESS = 0, SEND_PIN = 1, SEND_ONE_BYTE = 3, DATA = 5, SEND_CH_NAME = 6, SEND_PRESET_NAME = 7,
                   SEND_FW_VERSION = 8, PRESETS_DATA = 9, RECEIVED_UNKNOWN_CMD = 10, LINKING_AND_BYPASSES = 11,
                   RESET_HW_SETTINGS_SUCCESS = 13;
        const int _cReadsPerStatusFrame = 5;

        static DspUnit _current;
        static bool _looked;

        public string model, pin, firmware;
        public int inputs, outputs, links;
        public DspSettings settings;
        public DspSettings[] memories;
        public byte preset, eqType;
        public string[] inputNames, outputNames, memoryNames;
        public string serialNumber, bluetoothName;
        public bool adsDefaultGainSet, audioMuted, autoconnect;
        // Read by the status frame: set them to play the unit's side.
        public byte[] inputRTA = new byte[30], outputRTA = new byte[30];
        public bool adsOnline, milcClip;
        public bool[] accubassLEDs = new bool[6];
        public bool online, vanished, updating;
        public List<byte[]> received = new List<byte[]>();
        public byte[] image;

        List<byte> _fromApp = new List<byte>();
        List<byte> _message = new List<byte>();
        List<byte> _toApp = new List<byte>();
        int _reads, _imageIdx;

        public static DspUnit Current
        {
            get
            {
                if (!_looked)
                {
                    _looked = true;
                    string unitModel = Environment.GetEnvironmentVariable("DSP_UNIT");
                    if (!string.IsNullOrEmpty(unitModel))
                    {
                        _current = new DspUnit(unitModel, Environment.GetEnvironmentVariable("DSP_PIN") ?? "1234",
                                               Environment.GetEnvironmentVariable("DSP_FIRMWARE") ?? "v1.00");
                    }
                }
                return _current;
            }
        }

        public DspUnit(string model, string pin, string firmware)
        {
            this.model = model;
            this.pin = pin;
            this.firmware = firmware;
            int[] counts = new Dictionary<string, int[]> {
                { "DM-810", new[] { 5, 6, 3 } }, { "DM-608", new[] { 4, 5, 2 } }, { "D-4.800", new[] { 3, 3, 3 } },
                { "D-6.1200", new[] { 4, 4, 2 } }, { "D-5.1300", new[] { 4, 4, 2 } } }[model];
            inputs = counts[0];
            outputs = counts[1];
            links = counts[2];
            resetSettings();
        }

        void resetSettings()
        {
            settings = new DspSettings();
            memories = new DspSettings[4];
            memoryNames = new string[4];
            for (int m = 0; m < 4; m++)
            {
                memories[m] = new DspSettings();
                memoryNames[m] = "Preset " + (m + 1);
            }
            inputNames = new string[5];
            outputNames = new string[6];
            for (int ch = 0; ch < 6; ch++)
            {
                if (ch < 5)
                {
                    inputNames[ch] = "Input " + (ch + 1);
                }
                outputNames[ch] = "Output " + (ch + 1);
            }
            preset = 0;
            eqType = 0;
            adsDefaultGainSet = false;
        }

        /// <summary>Stops answering and acting (the unit is gone); what was on its way is lost; what the app writes is still logged.</summary>
        public void Vanish()
        {
            vanished = true;
            _toApp.Clear();
        }

        /// <summary>Answers again.</summary>
        public void Return()
        {
            vanished = false;
        }

        public void Open()
        {
            online = false;
            _fromApp.Clear();
            _message.Clear();
            _toApp.Clear();
        }

        public void Close()
        {
            online = false;
        }

        /// <summary>Bytes written by the driver: cut into frames, each whole message logged and, unless vanished, handled.</summary>
        public void Receive(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _fromApp.Add(data[i]);
            }
            while (_fromApp.Count > 0 && _fromApp.Count > _fromApp[0])
            {
                int length = _fromApp[0];
                _message.AddRange(_fromApp.GetRange(1, length));
                _fromApp.RemoveRange(0, length + 1);
                if (length < 255)
                {
                    byte[] message = _message.ToArray();
                    _message.Clear();
                    received.Add(message);
                    if (!vanished)
                    {
                        take(message);
                    }
                }
            }
        }

        /// <summary>One read of the driver: the bytes waiting for the app (a status frame is due every few reads while online).</summary>
        public int Poll()
        {
            if (vanished)
            {
                return 0;
            }
            if (online && !updating && (++_reads % _cReadsPerStatusFrame == 0))
            {
                sendStatus();
            }
            return _toApp.Count;
        }

        public int Send(byte[] buffer, int count)
        {
            count = Math.Min(count, _toApp.Count);
            _toApp.CopyTo(0, buffer, 0, count);
            _toApp.RemoveRange(0, count);
            return count;
        }

        void reply(List<byte> message)
        {
            message.Add(0); // closing byte
            int idx = 0;
            int length;
            do
            {
                length = Math.Min(255, message.Count - idx);
                _toApp.Add((byte)length);
                _toApp.AddRange(message.GetRange(idx, length));
                idx += length;
            } while (length == 255);
        }

        void reply(params byte[] message)
        {
            reply(new List<byte>(message));
        }

        void replyText(byte command, string text)
        {
            List<byte> message = new List<byte> { command };
            message.AddRange(Encoding.ASCII.GetBytes(text));
            reply(message);
        }

        static string text(byte[] m, int start, int length)
        {
            return Encoding.ASCII.GetString(m, start, Math.Min(length, m.Length - start)).Split('\0')[0];
        }

        static ushort word(byte low, byte high)
        {
            return (ushort)(low | (high << 8));
        }

        void take(byte[] m)
        {
            if (updating)
            {
                Array.Copy(m, 0, image, _imageIdx, Math.Min(m.Length, image.Length - _imageIdx));
                _imageIdx += m.Length;
                if (_imageIdx >= image.Length)
                {
                    Match version = Regex.Match(Encoding.Latin1.GetString(image), @"v\d+\.\d+");
                    firmware = version.Success ? version.Value : "corrupt";
                    updating = false;
                    online = false; // it resets with the new firmware
                }
                return;
            }
            DspSettings s = settings;
            switch (m[0])
            {
                case 0: // reset
                    online = false;
                    reply(SEND_ONE_BYTE, (byte)(firmware == "corrupt" ? 0xA1 : 0x80));
                    return;
                case 1: s.inputGain[m[1]] = m[2]; break;
                case 2: // delay left (or mono): output?, ch, low, high
                case 25: // delay right
                    ushort delay = word(m[3], m[4]);
                    if (m[1] == 0)
                    {
                        (m[0] == 2 ? s.inputDelayLeft : s.inputDelayRight)[m[2]] = delay;
                    }
                    else
                    {
                        (m[0] == 2 ? s.delayLeft : s.delayRight)[m[2]] = delay;
                    }
                    break;
                case 3: // 180 deg: output?, ch, left, right
                    (m[1] == 0 ? s.input180Left : s.output180Left)[m[2]] = m[3];
                    (m[1] == 0 ? s.input180Right : s.output180Right)[m[2]] = m[4];
                    break;
                case 4: // summing: ch, 5 inputs
                    for (int i = 0; i < 5; i++)
                    {
                        s.summing[m[1], i] = m[2 + i];
                    }
                    break;
                case 5: s.levelLeft[m[1]] = m[2]; s.levelRight[m[1]] = m[3]; break;
                case 6: s.acr3[m[1]] = m[2]; break;
                case 7: s.mono[m[1]] = m[2]; break;
                case 8: s.lowSlope[m[1]] = m[2]; s.highSlope[m[1]] = m[3]; break;
                case 9: s.lowFreq[m[1]] = word(m[3], m[2]); break;
                case 24: s.highFreq[m[1]] = word(m[3], m[2]); break;
                case 10: s.accubassThres[m[1]] = m[2]; break;
                case 11: s.accubassLevel[m[1]] = m[2]; break;
                case 23: s.accubassBypass[m[1]] = m[2]; break;
                case 12: // EQ all bands: ch, link state, 30 bands
                case 20: // EQ flat: ch, link state
                case 41: // EQ one band: ch, band, value, link state
                    byte link = (m[0] == 41) ? m[4] : m[2];
                    s.eqLinkState[m[1]] = link;
                    for (int band = 0; band < 30; band++)
                    {
                        if (m[0] == 41 && band != m[2])
                        {
                            continue;
                        }
                        byte value = (m[0] == 12) ? m[3 + band] : (m[0] == 41) ? m[3] : (byte)127;
                        if (link != 2)
                        {
                            s.eqLeft[m[1], band] = value;
                        }
                        if (link != 0)
                        {
                            s.eqRight[m[1], band] = value;
                        }
                    }
                    break;
                case 21: s.eqBypass[m[1]] = m[2]; break;
                case 22: eqType = m[2]; break;
                case 36: s.inputMute[m[1]] = m[2]; break;
                case 38: s.muteLeft[m[1]] = m[2]; s.muteRight[m[1]] = m[3]; break;
                case 43: s.links[m[1]] = m[2]; break;
                case 44: (m[2] == 0 ? s.adsRoutingLeft : s.adsRoutingRight)[m[1]] = m[3]; break;
                case 13: // change preset: preset, recall?
                    preset = m[1];
                    if (m[2] != 0)
                    {
                        settings = memories[preset].Copy();
                    }
                    break;
                case 18: memories[m[1]] = settings.Copy(); break;
                case 19: settings = memories[preset].Copy(); break;
                case 15: // reset hardware settings: reset PIN?
                    resetSettings();
                    if (m[1] != 0)
                    {
                        pin = "1234";
                    }
                    reply(RESET_HW_SETTINGS_SUCCESS);
                    return;
                case 16: pin = text(m, 1, 24); break;
                case 29: (m[1] == 0 ? inputNames : outputNames)[m[2]] = text(m, 3, 24); break;
                case 30: memoryNames[m[1]] = text(m, 2, 24); break;
                case 37: audioMuted = (m[1] != 0); break;
                case 40: online = true; break; // the app is online
                case 45: bluetoothName = text(m, 1, 7); break;
                case 46: serialNumber = text(m, 2, m[1]); break;
                case 48: autoconnect = (m[1] != 0); break;
                case 49: adsDefaultGainSet = (m[1] != 0); break;
                case 31: // firmware update: image size, low byte first
                    image = new byte[m[1] | (m[2] << 8) | (m[3] << 16) | (m[4] << 24)];
                    _imageIdx = 0;
                    updating = true;
                    break;
                case 17: // PIN, 24 bytes NUL-padded
                    List<byte> pinMessage = new List<byte> { SEND_PIN };
                    pinMessage.AddRange(Encoding.ASCII.GetBytes(pin.PadRight(24, '\0')));
                    reply(pinMessage);
                    return;
                case 156: // channel name: output?, ch
                    replyText(SEND_CH_NAME, (m[1] == 0 ? inputNames : outputNames)[m[2]]);
                    return;
                case 157: replyText(SEND_PRESET_NAME, memoryNames[m[1]]); return;
                case 158: replyText(SEND_FW_VERSION, model + "/" + firmware + "\0"); return;
                case 159: reply(SEND_ONE_BYTE, eqType); return;
                case 160: sendPresetsData(); return;
                case 162: sendLinkingAndBypasses(); return;
                default:
                    if (m[0] >= 50)
                    {
                        reply(RECEIVED_UNKNOWN_CMD);
                        return;
                    }
                    break;
            }
            reply(RECEIVED_SUCCESS);
        }

        void sendPresetsData()
        {
            List<byte> d = new List<byte> { PRESETS_DATA };
            foreach (DspSettings s in memories)
            {
                for (int ch = 0; ch < inputs; ch++)
                {
                    d.AddRange(new byte[] { s.inputGain[ch], s.inputMute[ch],
                        (byte)s.inputDelayLeft[ch], (byte)(s.inputDelayLeft[ch] >> 8),
                        (byte)s.inputDelayRight[ch], (byte)(s.inputDelayRight[ch] >> 8),
                        s.input180Left[ch], s.input180Right[ch] });
                }
                for (int ch = 0; ch < outputs; ch++)
                {
                    d.AddRange(new byte[] { s.levelLeft[ch], s.levelRight[ch], s.muteLeft[ch], s.muteRight[ch],
                        (byte)s.delayLeft[ch], (byte)(s.delayLeft[ch] >> 8), (byte)s.delayRight[ch], (byte)(s.delayRight[ch] >> 8),
                        s.output180Left[ch], s.output180Right[ch],
                        s.summing[ch, 0], s.summing[ch, 1], s.summing[ch, 2], s.summing[ch, 3], s.summing[ch, 4],
                        s.acr3[ch], s.mono[ch], s.lowSlope[ch], s.highSlope[ch],
                        (byte)s.lowFreq[ch], (byte)(s.lowFreq[ch] >> 8), 0, 0, (byte)s.highFreq[ch], (byte)(s.highFreq[ch] >> 8), 0, 0,
                        s.accubassThres[ch], s.accubassLevel[ch] });
                    for (int band = 0; band < 30; band++)
                    {
                        d.Add(s.eqLeft[ch, band]);
                    }
                    for (int band = 0; band < 30; band++)
                    {
                        d.Add(s.eqRight[ch, band]);
                    }
                    d.AddRange(new byte[] { s.eqLinkState[ch], s.adsRoutingLeft[ch], s.adsRoutingRight[ch] });
                }
            }
            d.Add(Convert.ToByte(adsDefaultGainSet));
            reply(d);
        }

        void sendLinkingAndBypasses()
        {
            List<byte> d = new List<byte> { LINKING_AND_BYPASSES };
            foreach (DspSettings s in memories)
            {
                for (int ch = 0; ch < outputs; ch++)
                {
                    d.Add(s.accubassBypass[ch]);
                }
                for (int ch = 0; ch < outputs; ch++)
                {
                    d.Add(s.eqBypass[ch]);
                }
                for (int i = 0; i < links; i++)
                {
                    d.Add(s.links[i]);
                }
            }
            reply(d);
        }

        /// <summary>RTA bands in and out, ADS online, preset, accubass LEDs, MILC clip, levels, last command OK,
        /// then autoconnect twice (the app reads it from either of the last two bytes).</summary>
        void sendStatus()
        {
            List<byte> d = new List<byte> { DATA };
            d.AddRange(inputRTA);
            d.AddRange(outputRTA);
            d.Add(Convert.ToByte(adsOnline));
            d.Add(preset);
            for (int ch = 0; ch < outputs; ch++)
            {
                d.Add(Convert.ToByte(accubassLEDs[ch]));
            }
            d.Add(Convert.ToByte(milcClip));
            for (int ch = 0; ch < outputs; ch++)
            {
                d.Add(settings.levelLeft[ch]);
                d.Add(settings.levelRight[ch]);
            }
            d.AddRange(new byte[] { 1, Convert.ToByte(autoconnect), Convert.ToByte(autoconnect) });
            reply(d);
        }
    }
}
