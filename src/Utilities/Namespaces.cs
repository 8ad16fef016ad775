namespace CalroMex.Styles
{
}

namespace CalroMex.Extensions
{
}

namespace CalroMex.BLE
{
}
