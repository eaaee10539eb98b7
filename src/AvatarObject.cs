/// <summary>
/// How an avatar unit looks: its parts, in place of the ones its data gives.
/// </summary>
public class AvatarObject {
}
