/*
 * Defines integer result codes for weapon operations and a response object that records an
 * operation's outcome. A new WeaponResponseObject has IsDone false until a Done overload stores
 * the code and any extra arguments. ToMessage then maps the code to a caption through Caption.Get,
 * using the constant's own name as the key. Success is 0, specific failures are negative and
 * UnkownError is 255.
 */
using UnityEngine;

public class WeaponErrorCode
{
	/// <summary>
	/// ToMessage has no case for 0, so a successful response gives an empty message.
	/// </summary>
	public const int Success                      = 0;
	
	public const int CantReformWeapon             = -1;
	public const int WeaponDesignIsNull           = -2;
	public const int ClientChoseBaseAttrNotMatch  = -3;
    public const int CantEnchantWeapon            = -4;
    public const int UuidDontHaveWeapon           = -5;
    public const int UserdataNotFound             = -6;
    public const int GetUserdataError             = -7;
    public const int SaveUserdataError            = -8;
    public const int GetNeedExpDataError          = -9;
    public const int GetCostDataError             = -10;
    public const int CostNotEnough                = -11;
	public const int UnitCantEquip                = -12;
	public const int UnitDontHaveEquipment        = -13;
    public const int RepeatEnchatSameWithRollEnchat = -14;
    public const int BasicAttrIdxWrong = -15;
    public const int NotNeedResetReform = -16;
    public const int ClientUIDNotMatch = -17;
    public const int WeaponIsLock = -18;
    public const int NoRevertEnchantData = -19;

    /// <summary>
    /// ToMessage has no case for this code, so it also gives an empty message.
    /// </summary>
    public const int WeaponLockStateSamewithDoLock = -101;

    /// <summary>
    /// Positive, unlike the other failures. The string Done overload also assigns it when parsing
    /// fails.
    /// </summary>
    public const int UnkownError = 255;

    public WeaponErrorCode() {

    }
}

/// <summary>
/// All setters are private, so only the Done overloads change the state after construction.
/// </summary>
public class WeaponResponseObject {

    public WeaponResponseObject() {
        this.IsDone = false;
    }

    public bool IsDone {
        get;
        private set;
    }

    public int ErrorCode {
        get;
        private set;
    }

    public object[] Args {
        get;
        private set;
    }

    /// <summary>
    /// The caption key is the constant's name. For example, ErrorCode -11 returns
    /// Caption.Get("CostNotEnough"). Success, WeaponLockStateSamewithDoLock and any unlisted value
    /// return string.Empty.
    /// </summary>
    public string ToMessage {
        get {
            switch (ErrorCode) {

                case WeaponErrorCode.CantReformWeapon: 
                    return Caption.Get("CantReformWeapon");

                case WeaponErrorCode.WeaponDesignIsNull: 
                    return Caption.Get("WeaponDesignIsNull");

                case WeaponErrorCode.ClientChoseBaseAttrNotMatch: 
                    return Caption.Get("ClientChoseBaseAttrNotMatch");

                case WeaponErrorCode.CantEnchantWeapon:
                    return Caption.Get("CantEnchantWeapon");

                case WeaponErrorCode.UuidDontHaveWeapon:                
                    return Caption.Get("UuidDontHaveWeapon");

                case WeaponErrorCode.UserdataNotFound:                
                    return Caption.Get("UserdataNotFound");

                case WeaponErrorCode.GetUserdataError: 
                    return Caption.Get("GetUserdataError");

                case WeaponErrorCode.SaveUserdataError: 
                    return Caption.Get("SaveUserdataError");

                case WeaponErrorCode.GetNeedExpDataError:                
                    return Caption.Get("GetNeedExpDataError");

                case WeaponErrorCode.GetCostDataError:                
                    return Caption.Get("GetCostDataError");

                case WeaponErrorCode.CostNotEnough:                
                    return Caption.Get("CostNotEnough");

                case WeaponErrorCode.UnitCantEquip:                
                    return Caption.Get("UnitCantEquip");

                case WeaponErrorCode.UnitDontHaveEquipment:                
                    return Caption.Get("UnitDontHaveEquipment");

			    case WeaponErrorCode.RepeatEnchatSameWithRollEnchat:
				    return Caption.Get("RepeatEnchatSameWithRollEnchat");

			    case WeaponErrorCode.BasicAttrIdxWrong:
					return Caption.Get("BasicAttrIdxWrong");

                case WeaponErrorCode.UnkownError:                
                    return Caption.Get("UnkownError");

				case WeaponErrorCode.NotNeedResetReform:
				return Caption.Get("NotNeedResetReform");

                case WeaponErrorCode.ClientUIDNotMatch:
                   return Caption.Get("ClientUIDNotMatch"); 

                case WeaponErrorCode.WeaponIsLock:
                    return Caption.Get("WeaponIsLock");

                case WeaponErrorCode.NoRevertEnchantData:
                    return Caption.Get("NoRevertEnchantData");

                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// For example, "-11" is stored as -11. Text that does not parse, including null, stores 255
    /// and logs the caption together with the raw text.
    /// </summary>
    public void Done(string errorCode, params object[] args) {
        int tmpInt;

        if (!int.TryParse(errorCode, out tmpInt)) {
            ErrorCode = WeaponErrorCode.UnkownError;
            Debug.LogError(string.Format("{0}: {1}", Caption.Get("UnkownError"), errorCode));
        } else {
            ErrorCode = tmpInt;
        }

        Args = args;
        IsDone = true;
    }

    /// <summary>
    /// Stores the value as given, with no check that it is one of the defined codes.
    /// </summary>
    public void Done(int errorCode, params object[] args) {
        this.ErrorCode = errorCode;
        this.Args = args;
        this.IsDone = true;
    }
}
