/// <summary>
/// The rock of dirt (desert) grounds; it behaves as any other rock.
/// </summary>
public class DesertRock : Rock {
}
