/*
 * Declares an empty class ETC in namespace TMC with no members.
 */
namespace TMC {
    class ETC {
    }
}
