namespace com.daltario.util
{
}
