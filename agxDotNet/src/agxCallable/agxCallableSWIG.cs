/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
namespace agxCallable {

public class agxCallableSWIG {

  public agxCallableSWIG() {
  }
}

}
