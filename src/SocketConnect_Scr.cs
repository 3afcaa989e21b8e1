/*
 * Connects the game client to a TCP server and keeps, per tank ID, the spawned tank, its Tank_Scr
 * and its latest network state. StartGame opens the socket, starts an async receive loop and sends
 * a registration. The reply (command 2) triggers a start request, and the answer to that (command
 * 3) gives the room and player IDs and spawns the local tank. Every message in both directions is
 * AES-CBC encrypted, base64 encoded and ended by a newline; ReceiveCallback cuts the stream into
 * lines, decrypts each one and GetBytes acts on its first byte. Location messages (command 1)
 * spawn a tank the first time an ID appears and otherwise replace that ID's MasterObject, which
 * Receiving hands out. Work on Unity objects is dispatched to the main thread, while
 * StartGameOffline builds four local tanks with no networking.
 */
using System.Security.Cryptography;
using UnityEngine;
using GALMEZA.Services.Analytics;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class SocketConnect_Scr : SingletonMonoBehaviour<SocketConnect_Scr>
{
    /// <summary>
    /// Taken from the command 2 reply and sent back as 8 big-endian bytes in every start request.
    /// </summary>
    [SerializeField] private long _accountID;
    /// <summary>
    /// Set from the command 3 reply and put at the front of every location message SendingBytes
    /// sends; zero makes GetBytes retry the start request.
    /// </summary>
    [SerializeField] private long _roomID;
    /// <summary>
    /// Read from byte 9 of the command 3 reply. CreateOpponent compares its tens digit with an
    /// incoming ID's, and ID % 10 picks a start dot.
    /// </summary>
    [SerializeField] public byte _playerID;

    /// <summary>
    /// Unity serializes public fields, so inspector values replace these initializers. IP must be a
    /// literal IPv4 address, because SetupServer passes it to IPAddress.Parse for an InterNetwork
    /// socket.
    /// </summary>
    public string IP = "192.168.1.14";
    public int PORT = 8090;
    /// <summary>
    /// CreateAes turns the UTF-8 bytes of these two strings into the AES key and IV, and the server
    /// must use the same pair.
    /// </summary>
    private string CRYPT_KEY = "YOUR_CRYPT_KEY16";
    private string INITIALIZATION_VECTOR = "YOUR_INIT_VECTOR";

    private Socket _clientSocket;
    private RijndaelManaged _aes;
    /// <summary>
    /// Sent with a one-byte length prefix, so its UTF-8 form must stay within 255 bytes.
    /// </summary>
    [SerializeField] private string _deviceID = "SomethingNameOfDevice";
    /// <summary>
    /// Each BeginReceive fills this from index 0, and ReceiveCallback copies what arrived before it
    /// issues the next receive.
    /// </summary>
    private byte[] _recieveBuffer = new byte[8142];
    /// <summary>
    /// Holds the start of a line whose newline has not arrived yet; a line that outgrows these 8142
    /// bytes is dropped.
    /// </summary>
    private byte[] _concatBuffer = new byte[8142];
    /// <summary>
    /// Count of bytes held in _concatBuffer and the offset for the next append; it is zero whenever
    /// _concatBufferUsed is false.
    /// </summary>
    private int _startPos = 0;
    private bool _concatBufferUsed = false;
    /// <summary>
    /// Set once an overlong partial line is dropped, so the rest of that line is thrown away up to
    /// its newline instead of being read as a new line.
    /// </summary>
    private bool _skipUntilNewline = false;

    /// <summary>
    /// The three dictionaries share keys: CreatingTank adds to all three and CreateOpponent removes
    /// from all three together. StartGame and StartGameOffline replace them, and EndGame leaves
    /// their entries in place.
    /// </summary>
    public static Dictionary<byte, GameObject> _tanksDict;
    private Dictionary<byte, Tank_Scr> _scriptsDict;
    private Dictionary<byte, MasterObject> _masterObjectsDict;
    /// <summary>
    /// Scratch target for TryGetValue; CreateOpponent relies on it still holding the tank found in
    /// its loop when it calls Destroy.
    /// </summary>
    private GameObject _gettedGO;

    /// <summary>
    /// One tank's state, with every number as a 16-bit short. On the wire it takes 40 bytes: the
    /// seventeen shorts from PositionX to InputAxisY in declared order, big-endian, then Type,
    /// IsShoot, IsDie, IsGhost, PowerUpType and IsPowerUp as one byte each. Type therefore sits at
    /// byte 34 even though it is declared first.
    /// </summary>
    [Serializable]
    public struct MasterObject
    {
        public Byte Type;
        public short PositionX, PositionY, PositionZ;
        public short RotationX, RotationY, RotationZ;
        public short VelocityX, VelocityY, VelocityZ;
        public short AngularVelocityX, AngularVelocityY, AngularVelocityZ;
        public short TargetPositionX, TargetPositionY, TargetPositionZ;
        public short InputAxisX, InputAxisY;
        public bool IsShoot, IsDie, IsGhost;
        public byte PowerUpType;
        public bool IsPowerUp;
    }

    /// <summary>
    /// ByteArrayToObject1 uses this binder. BinaryFormatter asks it for each type named in the
    /// stream, and any name other than MasterObject's full name throws SerializationException,
    /// which ByteArrayToObject1 catches.
    /// </summary>
    private sealed class MasterObjectBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(MasterObject).FullName)
            {
                return typeof(MasterObject);
            }
            throw new SerializationException("Unexpected type " + typeName);
        }
    }

    [SerializeField] private int _tankType;
    [SerializeField] private GameObject[] _tankPrefs;

    public AudioSource audioSourceMenu;
    public AudioSource audioSourceRace;

    public GameObject stat;

    public bool isSoundOn = true;
    public bool isMusicOn = true;

    /// <summary>
    /// Only flips the flag, with no audio source touched. ChangeMusic below also enables or
    /// disables both music sources, and a disabled AudioSource stops playing.
    /// </summary>
    public void ChangeSound()
    {
        isSoundOn = !isSoundOn;
    }

    public void ChangeMusic()
    {
        isMusicOn = !isMusicOn;
        audioSourceMenu.enabled = isMusicOn;
        audioSourceRace.enabled = isMusicOn;
    }

    /// <summary>
    /// Stores an index into _tankPrefs that is read only when the local tank is created, so a
    /// change made afterwards does not alter a tank already in play. Each call also logs an
    /// analytics event.
    /// </summary>
    public void SetTypeOfTank(int num)
    {
        _tankType = num;
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("action", "UpgradeTank");
        param.Add("label", "EquipTank " + _tankType);
        SingletonMonoBehaviour<AnalyticsController>.Instance.LogEvent("Interface", param);
    }

    /// <summary>
    /// Registers the new tank under ID in all three dictionaries. Dictionary.Add throws on an ID
    /// already present, so callers check first. ID 23 uses the object named StartDot_3. TypeOfTank
    /// must index _tankPrefs, and the prefab must carry Tank_Scr and Bot_Scr.
    /// </summary>
    public void CreatingTank(int TypeOfTank, byte ID, bool isPlayer, bool isMove, bool isBot, bool isOnline)
    {
        _tanksDict.Add(ID, Instantiate(_tankPrefs[TypeOfTank]));
        _scriptsDict.Add(ID, _tanksDict[ID].GetComponent<Tank_Scr>());
        _masterObjectsDict.Add(ID, new MasterObject());
        _scriptsDict[ID].SetOpponentNum(ID);
        _scriptsDict[ID].SetReturnDot(GameObject.Find("StartDot_" + ID % 10).transform);
        _scriptsDict[ID].SetPlayer(isPlayer);
        _scriptsDict[ID].SetMove(isMove);
        _scriptsDict[ID].SetOnline(isOnline);
        _scriptsDict[ID].GetComponent<Bot_Scr>().enabled = isBot;
    }

    /// <summary>
    /// Ignores IDs that already have a tank. Before spawning, it removes any tank whose units digit
    /// matches ID and whose tens digit is 1 to 3, keeping its position, rotation and checkpoint.
    /// For example, with ID 13 and _playerID 11, a tank 23 would be replaced. Matching tens digits
    /// give a moving bot of random type on the old tank's spot, or at its start if nothing was
    /// replaced; other IDs give a still, non-bot tank whose type comes from the state at byte 4.
    /// </summary>
    private void CreateOpponent(byte ID, byte[] data)
    {
        if (_tanksDict.TryGetValue(ID, out _gettedGO))
        {
            return;
        }
        Transform _prevCP = null;
        // The int overload of Random.Range excludes its maximum, so this yields 0, 1 or 2, and
        // _tankPrefs needs at least three entries.
        byte _type = (byte) UnityEngine.Random.Range(0, 3);
        Vector3 _prevPos = new Vector3();
        Quaternion _prevRot = new Quaternion();
        bool _prev = false;
        // The break keeps _gettedGO pointing at the first match, which the following lines remove
        // and destroy; ID itself is never a match, since the check above returned for it.
        for (int i = 1; i < 4; i++)
        {
            byte _prev_ID = (byte) (i * 10 + ID % 10);
            if (_tanksDict.TryGetValue(_prev_ID, out _gettedGO))
            {
                _prevCP = _tanksDict[_prev_ID].GetComponent<Bot_Scr>().GetCheckPoint();
                _prevPos = _tanksDict[_prev_ID].transform.position;
                _prevRot = _tanksDict[_prev_ID].transform.rotation;
                _tanksDict.Remove(_prev_ID);
                _scriptsDict.Remove(_prev_ID);
                _masterObjectsDict.Remove(_prev_ID);
                Destroy(_gettedGO);
                _prev = true;
                break;
            }
        }

        if ((ID / 10) != (_playerID / 10))
        {
            // If data is shorter than the 44 bytes the state needs, the parser returns a default
            // MasterObject, giving Type 0.
            if (data.Length > 5)
            {
                CreatingTank(ByteArrayToObjectBytes(data, 4).Type, ID, false, false, false, true);
            }
        }
        else
        {
            CreatingTank(_type, ID, false, true, true, true);
            if (_prev)
            {
                _tanksDict[ID].GetComponent<Bot_Scr>().SetCheckPoint(_prevCP);
                _tanksDict[ID].transform.position = _prevPos;
                _tanksDict[ID].transform.rotation = _prevRot;
            }
            else
            {
                _scriptsDict[ID].ReturnToStart();
            }
        }
    }

    /// <summary>
    /// Tank 11 is the local player with the chosen type, and 22, 33 and 44 are bots of random type;
    /// each ID % 10 selects its own start dot, StartDot_1 to StartDot_4.
    /// </summary>
    public void StartGameOffline()
    {
        _tanksDict = new Dictionary<byte, GameObject>();
        _scriptsDict = new Dictionary<byte, Tank_Scr>();
        _masterObjectsDict = new Dictionary<byte, MasterObject>();

        CreatingTank(_tankType, 11, true, true, false, false);
        _scriptsDict[11].ReturnToStart();

        CreatingTank(UnityEngine.Random.Range(0, 3), 22, false, true, true, false);
        _scriptsDict[22].ReturnToStart();

        CreatingTank(UnityEngine.Random.Range(0, 3), 33, false, true, true, false);
        _scriptsDict[33].ReturnToStart();

        CreatingTank(UnityEngine.Random.Range(0, 3), 44, false, true, true, false);
        _scriptsDict[44].ReturnToStart();

        // FindGameObjectWithTag returns only active objects, so the Statistic object must be
        // active here; it stays hidden until ShowStat.
        stat = GameObject.FindGameObjectWithTag("Statistic");
        stat.SetActive(false);
    }

    public void StartGame()
    {
        _tanksDict = new Dictionary<byte, GameObject>();
        _scriptsDict = new Dictionary<byte, Tank_Scr>();
        _masterObjectsDict = new Dictionary<byte, MasterObject>();

        stat = GameObject.FindGameObjectWithTag("Statistic");
        stat.SetActive(false);

        UnityThreadHelper.Dispatcher.Dispatch(
            () =>
            {
                Debug.Log("UnityThreadHelper is start");
            });

        // SetupServer must run first, because Register sends on the socket it opens.
        SetupServer();
        Register();
    }

    public void ShowStat()
    {
        stat.SetActive(true);
    }

    /// <summary>
    /// Connect blocks the calling thread. On a SocketException the error is logged and no receive
    /// loop starts.
    /// </summary>
    private void SetupServer()
    {
        try
        {
            _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _clientSocket.Connect(new IPEndPoint(IPAddress.Parse(IP), PORT));
        }
        catch (SocketException ex)
        {
            Debug.Log(ex.Message);
            return;
        }
        // Starts the receive loop; every ReceiveCallback that reads data issues the next
        // BeginReceive.
        _clientSocket.BeginReceive(_recieveBuffer, 0, _recieveBuffer.Length, SocketFlags.None, ReceiveCallback, null);
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame. Closing the socket makes the pending receive
    /// complete with an exception, which ReceiveCallback logs.
    /// </summary>
    public void EndGame()
    {
        GameObject[] objects = GameObject.FindGameObjectsWithTag("Tank");
        foreach (GameObject _go in objects)
        {
            Destroy(_go);
        }

        GameObject[] bullets = GameObject.FindGameObjectsWithTag("Bullet");
        foreach (GameObject _go in bullets)
        {
            Destroy(_go);
        }

        CloseSocket();
    }

    private void CloseSocket()
    {
        if(_clientSocket != null)
        {
            // A socket that never connected, or whose peer dropped, can't shut down; it still closes.
            try
            {
                _clientSocket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException ex)
            {
                Debug.Log(ex.Message);
            }
            _clientSocket.Close();
        }
    }

    /// <summary>
    /// Runs on a socket callback thread. Complete lines go to DecryptCommand and GetBytes in
    /// arrival order, and a partial line is held across calls in _concatBuffer.
    /// </summary>
    private void ReceiveCallback(IAsyncResult AR)
    {
        int recieved = 0;
        try
        {
            recieved = _clientSocket.EndReceive(AR);
        }
        catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
        {
            // The pending receive ends with an error once EndGame closes the socket.
            Debug.Log(ex.Message);
        }
        // Zero bytes means the server closed the connection. Returning without a new BeginReceive
        // ends the loop, as it does after an error.
        if (recieved <= 0)
        {
            return;
        }

        byte[] cachedBytes = new byte[recieved];
        if (Encoding.UTF8.GetBytes(CRYPT_KEY).Length > 0)
        {
            Buffer.BlockCopy(_recieveBuffer, 0, cachedBytes, 0, recieved);

            int lastPos = 0;
            for (int i = 0; i < recieved; i++)
            {
                if (cachedBytes[i] == 10)
                {
                    // Length of the line just ended, without its newline.
                    int newSize = i - lastPos;
                    if (_skipUntilNewline)
                    {
                        // end of a line that did not fit into _concatBuffer
                        _skipUntilNewline = false;
                    }
                    else if (_concatBufferUsed)
                    {
                        // The held bytes plus this piece would overflow, so the whole line is
                        // lost. _skipUntilNewline stays clear because the line ends here.
                        if (_startPos + newSize > _concatBuffer.Length)
                        {
                            _concatBufferUsed = false;
                            _startPos = 0;
                        }
                        else
                        {
                            // Example: C,D held with _startPos 2, then E,newline arrives; E is
                            // appended at 2, the three bytes C,D,E are decrypted and the state
                            // resets.
                            Buffer.BlockCopy(cachedBytes, lastPos, _concatBuffer, _startPos, newSize);
                            int bufferSize = _startPos + newSize;
                            byte[] concatedBytes = new byte[bufferSize];
                            Buffer.BlockCopy(_concatBuffer, 0, concatedBytes, 0, bufferSize);
                            _concatBufferUsed = false;
                            _startPos = 0;
                            concatedBytes = DecryptCommand(concatedBytes);
                            // The first decrypted byte selects the command.
                            GetBytes(concatedBytes[0], concatedBytes);
                        }
                    }
                    else
                    {
                        // The whole line lies inside this receive.
                        byte[] chunkBytes = new byte[newSize];
                        Buffer.BlockCopy(cachedBytes, lastPos, chunkBytes, 0, newSize);
                        chunkBytes = DecryptCommand(chunkBytes);
                        GetBytes(chunkBytes[0], chunkBytes);
                    }

                    lastPos = i + 1 /* <-- because \n is part of that chunk readed */;
                }
            }

            if (lastPos == 0) // {129, 130, 138, 0, 0}
            {
                if (_skipUntilNewline)
                {
                    // rest of a line that did not fit into _concatBuffer
                }
                else if (_concatBufferUsed && _startPos + recieved > _concatBuffer.Length)
                {
                    _concatBufferUsed = false;
                    _startPos = 0;
                    _skipUntilNewline = true;
                }
                else
                {
                    if (_concatBufferUsed)
                    {
                        Buffer.BlockCopy(cachedBytes, 0, _concatBuffer, _startPos, recieved);
                    }
                    else
                    {
                        Buffer.BlockCopy(cachedBytes, 0, _concatBuffer, 0, recieved);
                    }

                    _concatBufferUsed = true;
                    _startPos += recieved;
                }
            }
            else if (lastPos < recieved) // {1, 1, 129, 130, 138, 10, 1, 1, 138, }
            {
                Buffer.BlockCopy(cachedBytes, lastPos, _concatBuffer, 0, recieved - lastPos);
                _concatBufferUsed = true;
                _startPos += recieved - lastPos;
            }
            else // {129, 130, 138, 10}
            {
                _concatBufferUsed = false;
            }
        }
        else
        {
            Buffer.BlockCopy(_recieveBuffer, 0, cachedBytes, 0, recieved);
        }

        // Reached only after a positive read, so the loop continues for as long as data keeps
        // arriving.
        _clientSocket.BeginReceive(_recieveBuffer, 0, _recieveBuffer.Length, SocketFlags.None, ReceiveCallback, null);
    }

    /// <summary>
    /// Called on the receive thread with the decrypted message, and inputCommand is cmdData[0].
    /// </summary>
    private void GetBytes(byte inputCommand, byte[] cmdData)
    {
        if (inputCommand == 1 /* GetLocation */)
        {
            // The ID is read before dispatch, so the queued work uses this message's value.
            byte _numOpponent = cmdData[1];
            // The tanks and their states are read and changed on the main thread alone.
            UnityThreadHelper.Dispatcher.Dispatch(
                () =>
                {
                    if (!_tanksDict.TryGetValue(_numOpponent, out _gettedGO)) // Проверка, если бот не создан
                    {
                        CreateOpponent(_numOpponent, cmdData);
                    }
                    else
                    {
                        // The 40-byte state begins at byte 4; a short array makes the parser
                        // return a default MasterObject.
                        if (cmdData.Length > 4) // Если длина массива вообще норм, иначе - баг 
                        {
                            _masterObjectsDict[_numOpponent] = ByteArrayToObjectBytes(cmdData, 4);
                        }
                        else
                        {
                            Debug.Log("location length = null :(");
                        }
                    }
                });
        }
        else if (inputCommand == 2 /* GetRegistered */)
        {
            // Bytes 1 to 8 form the big-endian account ID, and the start request is sent straight
            // from this thread.
            _accountID = bytesToLong(GetAccountID(cmdData));
            Debug.Log("Your accountID = " + _accountID);
            SendStartGame(longToBytes(_accountID), Encoding.UTF8.GetBytes(_deviceID));
        }
        else if (inputCommand == 3 /* GetConnected */)
        {
            // The room ID uses the same bytes 1 to 8 as the account ID, and byte 9 holds the
            // player ID, so the message needs at least 10 bytes.
            _roomID = bytesToLong(GetRoomID(cmdData));
            _playerID = GetPlayerID(cmdData);
            if(_roomID == 0 || _playerID == 0)
            {
                UnityThreadHelper.Dispatcher.Dispatch(
                        () =>
                        {
                            // StartCoroutine must be called on the main thread, hence the
                            // dispatch. Every zero reply schedules another start request 0.2
                            // seconds later.
                            StartCoroutine(SendAfter(longToBytes(_accountID), Encoding.UTF8.GetBytes(_deviceID), 0.2f));
                        });
            }
            else
            {
                Debug.Log("Your roomID = " + _roomID);
                Debug.Log("Your playerID = " + _playerID);

                UnityThreadHelper.Dispatcher.Dispatch(
                        () =>
                        {
                            // Dictionary.Add in CreatingTank throws if this player ID already has
                            // a tank.
                            CreatingTank(_tankType, _playerID, true, true, false, true);
                            _scriptsDict[_playerID].ReturnToStart();
                        });
            }
        }
    }

    /// <summary>
    /// Copies bytes 1 to 8 into a fresh array, so data must hold at least 9 bytes; GetRoomID reads
    /// the same bytes.
    /// </summary>
    private byte[] GetAccountID(byte[] data)
    {
        byte[] accountID = new byte[8];
        for(int i = 0; i < accountID.Length; i++)
        {
            accountID[i] = data[i + 1];
        }
        return accountID;
    }

    private byte[] GetRoomID(byte[] data)
    {
        byte[] roomID = new byte[8];
        for(int i = 0; i < roomID.Length; i++)
        {
            roomID[i] = data[i + 1];
        }
        return roomID;
    }

    private byte GetPlayerID(byte[] data)
    {
        return data[9];
    }

    /// <summary>
    /// GetBuffer returns the stream's whole underlying array, not just the bytes written, so
    /// callers size the stream's capacity to the message. SendAsync starts the send and returns.
    /// </summary>
    private void SendData(MemoryStream stream)
    {
        SocketAsyncEventArgs sendData = new SocketAsyncEventArgs();
        byte[] targetBytes = EncryptCommand(stream.GetBuffer());

        sendData.SetBuffer(targetBytes, 0, targetBytes.Length);
        _clientSocket.SendAsync(sendData);
    }

    /// <summary>
    /// Runs lazily from the first encrypt or decrypt. Block size, mode and padding must match the
    /// server's settings.
    /// </summary>
    private void CreateAes()
    {
        if (CRYPT_KEY.Length > 0)
        {
            _aes = new RijndaelManaged();
            _aes.BlockSize = 128;
            _aes.KeySize = 256;
            _aes.Mode = CipherMode.CBC;
            _aes.Padding = PaddingMode.PKCS7;
            _aes.Key = Encoding.UTF8.GetBytes(CRYPT_KEY);
            _aes.IV = Encoding.UTF8.GetBytes(INITIALIZATION_VECTOR);
        }
    }

    /// <summary>
    /// A fresh encryptor per call makes each message an independent CBC chain from the IV, so the
    /// receiver can decrypt each line alone. Base64 never contains a newline, so the appended
    /// newline cleanly marks the end of the message.
    /// </summary>
    private byte[] ValidatedEncryptCommand(byte[] command)
    {
        ICryptoTransform encryptor = _aes.CreateEncryptor();
        byte[] encryptedBytes = encryptor.TransformFinalBlock(command, 0, command.Length);

        string finalBase64Encoded = System.Convert.ToBase64String(encryptedBytes);
        finalBase64Encoded += '\n';
        return Encoding.UTF8.GetBytes(finalBase64Encoded);
    }

    private byte[] EncryptCommand(byte[] command)
    {
        if (_aes != null)
        {
            return ValidatedEncryptCommand(command);
        }
        else
        {
            CreateAes();
            return ValidatedEncryptCommand(command);
        }
    }

    /// <summary>
    /// Expects one line without its newline. Invalid base64 throws FormatException and bad padding
    /// throws CryptographicException.
    /// </summary>
    private byte[] ValidatedDecryptCommand(byte[] encryptedBytes)
    {
        string lastEncryptedCommand = Encoding.UTF8.GetString(encryptedBytes);
        byte[] encryptedBytesFinal = System.Convert.FromBase64String(lastEncryptedCommand);

        ICryptoTransform decryptor = _aes.CreateDecryptor();
        byte[] decryptedBytes = decryptor.TransformFinalBlock(encryptedBytesFinal, 0, encryptedBytesFinal.Length);
        return decryptedBytes;
    }

    private byte[] DecryptCommand(byte[] encryptedBytes)
    {
        if (_aes != null)
        {
            return ValidatedDecryptCommand(encryptedBytes);
        }
        else
        {
            CreateAes();
            return ValidatedDecryptCommand(encryptedBytes);
        }
    }

    /// <summary>
    /// Builds command 2 as: command byte, one-byte name length and name, one-byte account length
    /// and account, two-byte big-endian info length and info. With the account name UserAcc1_2_3_4
    /// the sizes come to 2+8+1+14+2+8 = 35 bytes.
    /// </summary>
    public void Register()
    {
        string _username = "UserName";
        byte[] _usernameBytes = Encoding.UTF8.GetBytes(_username);

        // Each value runs from 0 to 99, so two runs rarely pick the same account name.
        int _randValue = UnityEngine.Random.Range(0, 100);
        int _rand2Value = UnityEngine.Random.Range(0, 100);
        int _rand3Value = UnityEngine.Random.Range(0, 100);
        int _rand4Value = UnityEngine.Random.Range(0, 100);
        string _userAcc = "UserAcc" + _randValue + "_" + _rand2Value + "_" + _rand3Value + "_" + _rand4Value;
        byte[] _userAccBytes = Encoding.UTF8.GetBytes(_userAcc);

        string _info = "UserInfo";
        byte[] _infoBytes = Encoding.UTF8.GetBytes(_info);
        byte[] _infoSizeBytes = shortToBytes((short)_infoBytes.Length);

        // Matches the bytes written exactly, so the buffer SendData encrypts holds the message and
        // nothing more.
        int _arrayCount = (2) + (_usernameBytes.Length) + (1) + (_userAccBytes.Length) +
                          (_infoSizeBytes.Length) + (_infoBytes.Length);

        MemoryStream _mStream = new MemoryStream(_arrayCount);

        _mStream.WriteByte(2);
        _mStream.WriteByte((byte)_usernameBytes.Length);
        _mStream.Write(_usernameBytes, 0, _usernameBytes.Length);
        _mStream.WriteByte((byte)_userAccBytes.Length);
        _mStream.Write(_userAccBytes, 0, _userAccBytes.Length);
        _mStream.Write(_infoSizeBytes, 0, _infoSizeBytes.Length);
        _mStream.Write(_infoBytes, 0, _infoBytes.Length);
        _mStream.Close();
        
        SendData(_mStream);
    }

    /// <summary>
    /// Coroutine that waits timer seconds and then resends the start request.
    /// </summary>
    IEnumerator SendAfter(byte[] accountID, byte[] deviceID, float timer)
    {
        yield return new WaitForSeconds(timer);
        SendStartGame(accountID, deviceID);
    }

    /// <summary>
    /// Builds command 3 as: command byte, the 8 account ID bytes, one-byte device ID length and the
    /// device ID; the capacity equals the bytes written.
    /// </summary>
    public void SendStartGame(byte[] accountID, byte[] deviceID)
    {
        MemoryStream mStream = new MemoryStream(1 + accountID.Length + 1 + deviceID.Length);

        mStream.WriteByte(3);
        mStream.Write(accountID, 0, accountID.Length);
        mStream.WriteByte((byte)deviceID.Length);
        mStream.Write(deviceID, 0, deviceID.Length);
        
        SendData(mStream);        
    }

    /// <summary>
    /// Packs the state into the 40-byte layout, with capacity 40 equal to what is written, so the
    /// size field reads 40. The outer message is: command 1, the 8-byte room ID, the tank ID, the
    /// length-prefixed device ID, the two-byte size, and the state.
    /// </summary>
    public void SendingBytes(MasterObject masterObject, byte ID)
    {
        MemoryStream mStream_player = new MemoryStream(40);
        byte[] bytesArray = shortToBytes(masterObject.PositionX);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.PositionY);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.PositionZ);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.RotationX);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.RotationY);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.RotationZ);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.VelocityX);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.VelocityY);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.VelocityZ);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.AngularVelocityX);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.AngularVelocityY);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.AngularVelocityZ);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.TargetPositionX);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.TargetPositionY);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.TargetPositionZ);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.InputAxisX);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        bytesArray = shortToBytes(masterObject.InputAxisY);
        mStream_player.Write(bytesArray, 0, bytesArray.Length);
        mStream_player.WriteByte(masterObject.Type);
        mStream_player.WriteByte(masterObject.IsShoot ? (byte)1 : (byte)0);
        mStream_player.WriteByte(masterObject.IsDie ? (byte)1 : (byte)0);
        mStream_player.WriteByte(masterObject.IsGhost ? (byte)1 : (byte)0);
        mStream_player.WriteByte(masterObject.PowerUpType);
        mStream_player.WriteByte(masterObject.IsPowerUp ? (byte)1 : (byte)0);
        mStream_player.Close();
        bytesArray = mStream_player.GetBuffer();

        byte[] _roomIDBytes = longToBytes(_roomID);
        byte[] _dataSizeBytes = shortToBytes((short)bytesArray.Length);

        MemoryStream mStream = new MemoryStream((1) + (_roomIDBytes.Length) + (1) + (_dataSizeBytes.Length) + (bytesArray.Length));

        mStream.WriteByte(1);
        mStream.Write(_roomIDBytes, 0, _roomIDBytes.Length);
        mStream.WriteByte(ID);

        mStream.WriteByte((byte)Encoding.UTF8.GetBytes(_deviceID).Length);
        mStream.Write(Encoding.UTF8.GetBytes(_deviceID), 0, Encoding.UTF8.GetBytes(_deviceID).Length);

        mStream.Write(_dataSizeBytes, 0, _dataSizeBytes.Length);
        mStream.Write(bytesArray, 0, bytesArray.Length);
        mStream.Close();

        SendData(mStream);
    }

    /// <summary>
    /// Returns the last state received for num, all zeros until the first location after the tank
    /// was created; an ID never created throws KeyNotFoundException.
    /// </summary>
    public MasterObject Receiving(byte num)
    {
        return _masterObjectsDict[num];
    }

    /// <summary>
    /// Unloads scenes 1 to 3 by build index and loads track i additively, so scene 0 stays loaded.
    /// </summary>
    public void ChangeTrack(int i)
    {
        for(int j = 1; j < 4; j++)
        {
            UnityEngine.SceneManagement.SceneManager.UnloadScene(j);
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene(i, UnityEngine.SceneManagement.LoadSceneMode.Additive);
    }

    /// <summary>
    /// Writes big-endian, from the last byte backwards: 258 becomes 0,0,0,0,0,0,1,2.
    /// </summary>
    public static byte[] longToBytes(long l)
    {
        byte[] result = new byte[8];
        for (int i = 7; i >= 0; i--)
        {
            result[i] = (byte)(l & 0xFF);
            l >>= 8;
        }

        return result;
    }

    /// <summary>
    /// Reverse of longToBytes; it reads b[0] to b[7], shifting each earlier byte up by 8 bits.
    /// </summary>
    public static long bytesToLong(byte[] b)
    {
        long result = 0;
        for (int i = 0; i < 8; i++)
        {
            result <<= 8;
            result |= (b[i] & 0xFF);
        }

        return result;
    }

    /// <summary>
    /// Same big-endian scheme on 4 bytes: 258 becomes 0,0,1,2.
    /// </summary>
    public static byte[] intToBytes(int l)
    {
        byte[] result = new byte[4];
        for (int i = 3; i >= 0; i--)
        {
            result[i] = (byte)(l & 0xFF);
            l >>= 8;
        }

        return result;
    }

    public static int bytesToInt(byte[] b)
    {
        int result = 0;
        for (int i = 0; i < 4; i++)
        {
            result <<= 8;
            result |= (b[i] & 0xFF);
        }

        return result;
    }

    /// <summary>
    /// The arithmetic shift keeps the sign: -2 gives FE in result[1], then the shift leaves -1, so
    /// result[0] is FF.
    /// </summary>
    public static byte[] shortToBytes(short l)
    {
        byte[] result = new byte[2];
        for (int i = 1; i >= 0; i--)
        {
            result[i] = (byte)(l & 0xFF);
            l >>= 8;
        }

        return result;
    }

    /// <summary>
    /// FF,FE decodes as follows: 255 is shifted to -256 once cast back to short, then OR with FE
    /// gives -2, the inverse of shortToBytes.
    /// </summary>
    public static short bytesToShort(byte[] b)
    {
        short result = 0;
        for (int i = 0; i < 2; i++)
        {
            result <<= 8;
            result |= (short)(b[i] & 0xFF);
        }

        return result;
    }

    /// <summary>
    /// Produces BinaryFormatter output, not the fixed 40-byte layout used on the socket; null gives
    /// null.
    /// </summary>
    public static byte[] ObjectToByteArray(object obj)
    {
        if (obj == null)
        {
            return null;
        }

        BinaryFormatter bf = new BinaryFormatter();
        MemoryStream ms = new MemoryStream();
        bf.Serialize(ms, obj);

        return ms.ToArray();
    }

    public static MasterObject ByteArrayToObject1(byte[] arrBytes, int offset)
    {
        try
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Binder = new MasterObjectBinder();

            // Deserialize reads from the current position, so the tail from offset is copied in
            // and the stream is rewound first.
            memoryStream.Write(arrBytes, offset, arrBytes.Length - offset);
            memoryStream.Seek(0, SeekOrigin.Begin);
            MasterObject obj = (MasterObject)binaryFormatter.Deserialize(memoryStream);

            return obj;
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            return new MasterObject();
        }
    }

    /// <summary>
    /// Reads the fixed 40-byte layout starting at offset, and a flag is true only for exactly 1. An
    /// array shorter than offset plus 40 throws inside, which is logged and gives a default
    /// MasterObject.
    /// </summary>
    public MasterObject ByteArrayToObjectBytes(byte[] arrBytes, int offset)
    {
        try
        {
            MasterObject obj = new MasterObject()
            {
                PositionX = GetShortBytes(arrBytes, 0 + offset),                  // 2
                PositionY = GetShortBytes(arrBytes, 2 + offset),                  // 2
                PositionZ = GetShortBytes(arrBytes, 4 + offset),                  // 2
                RotationX = GetShortBytes(arrBytes, 6 + offset),                  // 2
                RotationY = GetShortBytes(arrBytes, 8 + offset),                  // 2
                RotationZ = GetShortBytes(arrBytes, 10 + offset),                 // 2
                VelocityX = GetShortBytes(arrBytes, 12 + offset),                 // 2
                VelocityY = GetShortBytes(arrBytes, 14 + offset),                 // 2
                VelocityZ = GetShortBytes(arrBytes, 16 + offset),                 // 2
                AngularVelocityX = GetShortBytes(arrBytes, 18 + offset),          // 2
                AngularVelocityY = GetShortBytes(arrBytes, 20 + offset),          // 2
                AngularVelocityZ = GetShortBytes(arrBytes, 22 + offset),          // 2
                TargetPositionX = GetShortBytes(arrBytes, 24 + offset),           // 2
                TargetPositionY = GetShortBytes(arrBytes, 26 + offset),           // 2
                TargetPositionZ = GetShortBytes(arrBytes, 28 + offset),           // 2
                InputAxisX = GetShortBytes(arrBytes, 30 + offset),                // 2
                InputAxisY = GetShortBytes(arrBytes, 32 + offset),                // 2
                Type = arrBytes[34 + offset],                                     // 1
                IsShoot = arrBytes[35 + offset] == 1,                             // 1
                IsDie = arrBytes[36 + offset] == 1,                               // 1
                IsGhost = arrBytes[37 + offset] == 1,                             // 1
                PowerUpType = arrBytes[38 + offset],                              // 1
                IsPowerUp = arrBytes[39 + offset] == 1                            // 1
            };
            return obj;
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            return new MasterObject();
        }
    }

    /// <summary>
    /// Copies 4 bytes from offset and decodes them big-endian through bytesToInt.
    /// </summary>
    private int GetIntBytes(byte[] arrBytes, int offset)
    {
        byte[] intBytes = new byte[4];
        for (int i = 0; i < intBytes.Length; i++)
        {
            intBytes[i] = arrBytes[i + offset];
        }
        return bytesToInt(intBytes);
    }

    /// <summary>
    /// Copies 2 bytes from offset and decodes them big-endian; ByteArrayToObjectBytes uses this for
    /// every short field.
    /// </summary>
    private short GetShortBytes(byte[] arrBytes, int offset)
    {
        byte[] shortBytes = new byte[2];
        for(int i = 0; i < shortBytes.Length; i++)
        {
            shortBytes[i] = arrBytes[i + offset];
        }
        return bytesToShort(shortBytes);
    }
}
