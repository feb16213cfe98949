//Interface for serializeable ips objects.  Must contain a type id for serialization.
public interface MsgObject {
	/// <summary>
	/// A reader uses this id to choose the type to rebuild, so each implementing type needs its own
	/// value.
	/// </summary>
	string ObjectType {get;}
}
